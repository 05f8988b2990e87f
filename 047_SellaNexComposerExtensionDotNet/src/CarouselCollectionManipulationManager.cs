/*
 * An ItemsSizedCollectionManipulationManager subclass that adds only a parameterless constructor
 * chaining to base.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet {
    public class CarouselCollectionManipulationManager : ItemsSizedCollectionManipulationManager {
        public CarouselCollectionManipulationManager() : base() { }
    }
}

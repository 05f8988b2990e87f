using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.DomainComponents.Events;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.Contracts
{
    /// <summary>
    /// Defintion de l'asset particle
    /// </summary>
    [IFWViewModelInterface(Description = "IIFWParticleContract", Version = 1.0)]
    [IFWContractDefinition(Name = "ParticleContract")]
    public interface IIFWParticleContract : IIFWContract
    {
        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>
        /// The speed.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double Speed { get; set; }

        /// <summary>
        /// Gets or sets the speed min.
        /// </summary>
        /// <value>
        /// The speed min.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double SpeedMin { get; set; }

        /// <summary>
        /// Gets or sets the speed max.
        /// </summary>
        /// <value>
        /// The speed max.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double SpeedMax { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double Size { get; set; }

        /// <summary>
        /// Gets or sets the size min.
        /// </summary>
        /// <value>
        /// The size min.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double SizeMin { get; set; }

        /// <summary>
        /// Gets or sets the size max.
        /// </summary>
        /// <value>
        /// The size max.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double SizeMax { get; set; }

        /// <summary>
        /// Gets or sets the life.
        /// </summary>
        /// <value>
        /// The life.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double Life { get; set; }

        /// <summary>
        /// Gets or sets the life min.
        /// </summary>
        /// <value>
        /// The life min.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double LifeMin { get; set; }

        /// <summary>
        /// Gets or sets the life max.
        /// </summary>
        /// <value>
        /// The life max.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double LifeMax { get; set; }

        /// <summary>
        /// Gets or sets the direction angle.
        /// </summary>
        /// <value>
        /// The direction angle.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double DirectionAngle { get; set; }

        /// <summary>
        /// Gets or sets the cone angle.
        /// </summary>
        /// <value>
        /// The cone angle.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double ConeAngle { get; set; }

        /// <summary>
        /// Gets or sets the rotation velocity minimum.
        /// </summary>
        /// <value>
        /// The rotation velocity minimum.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double RotationVelocityMin { get; set; }

        /// <summary>
        /// Gets or sets the rotation velocity maximum.
        /// </summary>
        /// <value>
        /// The rotation velocity maximum.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double RotationVelocityMax { get; set; }

        /// <summary>
        /// Gets or sets the gravity.
        /// </summary>
        /// <value>
        /// The gravity.
        /// </value>
        [IFWViewModelInterfaceProperty]
        double Gravity { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
        [IFWViewModelInterfaceProperty]
        int Quantity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is demo mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is demo mode; otherwise, <c>false</c>.
        /// </value>
        [IFWViewModelInterfaceProperty]
        bool IsDemoMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [active touch].
        /// </summary>
        /// <value>
        /// <c>true</c> if [active touch]; otherwise, <c>false</c>.
        /// </value>
        [IFWViewModelInterfaceProperty]
        bool ActiveTouch { get; set; }

        /// <summary>
        /// Gets or sets the source particle image.
        /// </summary>
        /// <value>
        /// The source particle image.
        /// </value>
        [IFWViewModelInterfaceProperty]
        System.Uri SourceParticleImage { get; set; }

        /// <summary>
        /// Exposed to the view model like the other particle settings, so an authoring tool can
        /// read and script it.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        bool IsLoading { get; set; }

        /// <summary>
        /// Bubbles up the tree, so a container above the particle asset can react when loading
        /// starts or ends. Its arguments carry no loading value, so a handler has to read IsLoading
        /// itself.
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent()]
        event IFWTreeEventHandler IsLoadingChanged;

        /// <summary>
        /// Event being raised when EmitParticle asked
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Cascading)]
        [IFWViewModelInterfaceEvent(Description = "Event being raised when EmitParticle asked")]
        event EmitParticleTreeEventHandler EmitParticleAsked;
    }
}

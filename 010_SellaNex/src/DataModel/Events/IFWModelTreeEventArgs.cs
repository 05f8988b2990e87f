/*
 * Defines tree-event payloads that add the originating data model to the base tree event
 * arguments, plus generic variants that carry one or two extra typed parameters. Each constructor
 * forwards the routed event and view model to the base, which marks the event as propagating. It
 * then stores its own extra values. IFWModelChangedEventArgs fixes the event to a shared
 * ModelChanged descriptor with bubbling routing.
 */
using System.Runtime.CompilerServices;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;


namespace SellaNex.DataModel.Events
{
    public class IFWModelTreeEventArgs : IFWTreeEventArgs
    {
        #region Properties

        [IFWViewModelInterfaceProperty]
        public IFWAbstractModel SourceModel { get; protected set; }

        #endregion


        #region Constructors

        public IFWModelTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, IFWAbstractModel refSourceModel) : base(refRoutedEvent, refViewModel)
        {
            SourceModel = refSourceModel;
        }

        #endregion
    }


    public class IFWModelChangedEventArgs : IFWModelTreeEventArgs
    {
        #region Properties

        /// <summary>
        /// A single instance is created once for the type and passed to the base by every
        /// IFWModelChangedEventArgs, so all of them report the same TreeEvent, routed with the
        /// Bubbling mode.
        /// </summary>
        public static IFWTreeEvent ModelChangedEvent = new IFWTreeEvent("ModelChanged", IFWRoutingMode.Bubbling); 

        public IFWAbstractModel Model { get; protected set; }

        #endregion


        #region Constructors

        /// <summary>
        /// The same model is stored twice: as SourceModel through the base constructor and as Model
        /// here.
        /// </summary>
        public IFWModelChangedEventArgs(IFWTreeViewModel refSource, IFWAbstractModel refModel) : base(ModelChangedEvent, refSource, refModel)
        {
            Model = refModel;
        }

        #endregion
    }


    public class IFWModelTreeEventArgs<T> : IFWModelTreeEventArgs
    {
        #region Properties

        [IFWViewModelInterfaceProperty]
        public T Param { get; protected set; }

        #endregion


        #region Constructors

        public IFWModelTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, IFWAbstractModel refSourceModel, T refParam)
                                        : base(refRoutedEvent, refViewModel, refSourceModel)
        {
            // Param is set after the base has already filled TreeEvent, both view-model sources
            // and SourceModel.
            Param = refParam;
        }

        #endregion
    }


    public class IFWModelTreeEventArgs<T, U> : IFWModelTreeEventArgs
    {
        #region Properties

        [IFWViewModelInterfaceProperty]
        public T FirstParam { get; protected set; }

        [IFWViewModelInterfaceProperty]
        public U SecondParam { get; protected set; }

        #endregion


        #region Constructors

        public IFWModelTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, IFWAbstractModel refSourceModel, T refFirstParam, U refSecondParam)
                                        : base(refRoutedEvent, refViewModel, refSourceModel)
        {
            // Both parameters are stored as given, with no null checks, after the base constructor
            // has run.
            FirstParam = refFirstParam;
            SecondParam = refSecondParam;
        }

        #endregion
    }
}

/*
 * Edits an ordered effects list by keeping two collections in step. EditedEffects holds only the
 * active effect definitions, while SourceCollection holds one IFWEffectEdition row per effect.
 * Setting EditedEffects rebuilds the rows: the listed effects come first as active, followed by an
 * inactive default of each of the five known types that is not listed. Changing the rows rebuilds
 * EditedEffects from the active rows in order, and two ignore flags stop each rebuild from setting
 * off the other. Per-effect editor controls raise EditorValueChanged, and this control handles it
 * by regenerating the rows from the editors, with each row's activity derived again from its
 * value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SellaNex.SystemCore;
using SellaNex.Events;
using SellaNex.Effects;

namespace PropertyInspector.Plugin.Composer.Controls.TypeEditors
{
    public class IFWEffectsCollectionTypeEditor : OrderedItemsTypeEditor<IFWObservableCollection<IFWEffectEdition>, IFWEffectEdition>
    {
        #region Properties

        public IFWEffectsCollection EditedEffects
        {
            get { return (IFWEffectsCollection)GetValue(EditedEffectsProperty); }
            set { SetValue(EditedEffectsProperty, value); }
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// True only while UpdateEffectsFromEffectsEditionCollection assigns EditedEffects. This
        /// stops OnEditedEffectsChanged from rebuilding the rows out of a value that was just
        /// derived from them.
        /// </summary>
        protected bool m_bIgnoreEffectsCollectionChanges = false;
        /// <summary>
        /// True only while the rows are rebuilt from EditedEffects. This stops
        /// OnSourceCollectionChanged from writing the same effects straight back.
        /// </summary>
        protected bool m_bIgnoreEffectsEditionCollectionChanges = false;

        protected override int MinItemsCount { get { return 0; } }

        /// <summary>
        /// Up to 10 rows. Whenever EditedEffects is not null,
        /// UpdateEffectsEditionCollectionFromEffects creates at least five rows, because every
        /// known type missing from the list is added as an inactive row.
        /// </summary>
        protected override int MaxItemsCount { get { return 10; } }

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty EditedEffectsProperty =
            DependencyProperty.Register("EditedEffects", typeof(IFWEffectsCollection), typeof(IFWEffectsCollectionTypeEditor), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnEditedEffectsChanged)));

        #endregion

        #region Routed events

        /// <summary>
        /// Bubbling, so a value change in any nested effect editor reaches the handler that this
        /// control registers in its constructor.
        /// </summary>
        public static readonly RoutedEvent EditorValueChangedEvent = EventManager.RegisterRoutedEvent("EditorValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWEffectsCollectionTypeEditor));
        public event RoutedEventHandler EditorValueChanged
        {
            add { AddHandler(EditorValueChangedEvent, value); }
            remove { RemoveHandler(EditorValueChangedEvent, value); }
        }

        protected RoutedEventArgs RaiseEditorValueChangedEvent()
        {
            return RaiseEditorValueChangedEvent(this);
        }

        /// <summary>
        /// Static so that the effect editor controls can raise the event from themselves. A null
        /// target raises nothing and returns null.
        /// </summary>
        internal static RoutedEventArgs RaiseEditorValueChangedEvent(DependencyObject target)
        {
            if (target == null)
                return null;
            RoutedEventArgs args = new RoutedEventArgs();
            args.RoutedEvent = EditorValueChangedEvent;
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        #endregion

        #region CLR callbacks

        private static void OnEditedEffectsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWEffectsCollectionTypeEditor that = (IFWEffectsCollectionTypeEditor)d;
            IFWEffectsCollection oldEditedEffects = (IFWEffectsCollection)e.OldValue;
            IFWEffectsCollection newEditedEffects = that.EditedEffects;
            that.OnEditedEffectsChanged(oldEditedEffects, newEditedEffects);
        }

        #endregion

        #region Constructors

        static IFWEffectsCollectionTypeEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWEffectsCollectionTypeEditor), new FrameworkPropertyMetadata(typeof(IFWEffectsCollectionTypeEditor)));
        }

        public IFWEffectsCollectionTypeEditor()
        {
            AddHandler(EditorValueChangedEvent, new RoutedEventHandler(OnAnyEditorChanged));
        }

        #endregion

        #region Protected members

        protected void OnAnyEditorChanged(object sender, RoutedEventArgs e)
        {
            UpdateSourceCollectionFromEditors();
        }

        /// <summary>
        /// Skipped while this control is assigning EditedEffects itself. Any other assignment
        /// rebuilds all the rows.
        /// </summary>
        protected virtual void OnEditedEffectsChanged(IFWEffectsCollection oldEditedEffects, IFWEffectsCollection newEditedEffects)
        {
            if (m_bIgnoreEffectsCollectionChanges == false)
            {
                UpdateEffectsEditionCollectionFromEffects();
            }
        }

        /// <summary>
        /// The base call rebuilds the editors unless the change came from
        /// UpdateSourceCollectionFromEditors. After that, unless the rows were derived from
        /// EditedEffects, the active rows are written out to EditedEffects, and this includes
        /// changes that come from the editors.
        /// </summary>
        protected override void OnSourceCollectionChanged(IFWObservableCollection<IFWEffectEdition> oldSourceCollection, IFWObservableCollection<IFWEffectEdition> newSourceCollection)
        {
            base.OnSourceCollectionChanged(oldSourceCollection, newSourceCollection);

            if (m_bIgnoreEffectsEditionCollectionChanges == false)
            {
                UpdateEffectsFromEffectsEditionCollection();
            }
        }

        /// <summary>
        /// Maps each known effect view model to its editor control and copies its single value. Any
        /// other effect type, including a null Effect, throws.
        /// </summary>
        protected override Control CreateEditorForSourceCollectionItem(IFWEffectEdition refItem)
        {
            if (refItem.Effect is IFWBlurEffectDefinitionVM)
            {
                return new IFWBlurEffectDefinitionTypeEditor() { Radius = (refItem.Effect as IFWBlurEffectDefinitionVM).Radius };
            }
            else if (refItem.Effect is IFWGrayscaleEffectDefinitionVM)
            {
                return new IFWGrayscaleEffectDefinitionTypeEditor() { Factor = (refItem.Effect as IFWGrayscaleEffectDefinitionVM).Factor };
            }
            else if (refItem.Effect is IFWSepiaEffectDefinitionVM)
            {
                return new IFWSepiaEffectDefinitionTypeEditor() { Factor = (refItem.Effect as IFWSepiaEffectDefinitionVM).Factor };
            }
            else if (refItem.Effect is IFWHueRotateEffectDefinitionVM)
            {
                return new IFWHueRotateEffectDefinitionTypeEditor() { Angle = (refItem.Effect as IFWHueRotateEffectDefinitionVM).Angle };
            }
            else if (refItem.Effect is IFWBrightnessEffectDefinitionVM)
            {
                return new IFWBrightnessEffectDefinitionTypeEditor() { Factor = (refItem.Effect as IFWBrightnessEffectDefinitionVM).Factor };
            }
            else
            {
                throw new Exception("Unexpected effect type !");
            }
        }

        /// <summary>
        /// The inverse mapping: each editor yields a fresh view model, and IsActive is derived from
        /// the value. For example, blur radius 0, grayscale or sepia factor 0, and hue angle 0 are
        /// inactive, and brightness is inactive only at factor 100. A row left at its neutral value
        /// therefore drops out of EditedEffects.
        /// </summary>
        protected override IFWEffectEdition CreateSourceCollectionItemForEditor(Control refEditor)
        {
            if (refEditor is IFWBlurEffectDefinitionTypeEditor)
            {
                return new IFWEffectEdition() { IsActive = (refEditor as IFWBlurEffectDefinitionTypeEditor).Radius > 0, Effect = new IFWBlurEffectDefinitionVM() { Radius = (refEditor as IFWBlurEffectDefinitionTypeEditor).Radius } };
            }
            else if (refEditor is IFWGrayscaleEffectDefinitionTypeEditor)
            {
                return new IFWEffectEdition() { IsActive = (refEditor as IFWGrayscaleEffectDefinitionTypeEditor).Factor > 0, Effect = new IFWGrayscaleEffectDefinitionVM() { Factor = (refEditor as IFWGrayscaleEffectDefinitionTypeEditor).Factor } };
            }
            else if (refEditor is IFWSepiaEffectDefinitionTypeEditor)
            {
                return new IFWEffectEdition() { IsActive = (refEditor as IFWSepiaEffectDefinitionTypeEditor).Factor > 0, Effect = new IFWSepiaEffectDefinitionVM() { Factor = (refEditor as IFWSepiaEffectDefinitionTypeEditor).Factor } };
            }
            else if (refEditor is IFWHueRotateEffectDefinitionTypeEditor)
            {
                return new IFWEffectEdition() { IsActive = (refEditor as IFWHueRotateEffectDefinitionTypeEditor).Angle != 0, Effect = new IFWHueRotateEffectDefinitionVM() { Angle = (refEditor as IFWHueRotateEffectDefinitionTypeEditor).Angle } };
            }
            else if (refEditor is IFWBrightnessEffectDefinitionTypeEditor)
            {
                return new IFWEffectEdition() { IsActive = (refEditor as IFWBrightnessEffectDefinitionTypeEditor).Factor != 100, Effect = new IFWBrightnessEffectDefinitionVM() { Factor = (refEditor as IFWBrightnessEffectDefinitionTypeEditor).Factor } };
            }
            else
            {
                throw new Exception("Unexpected effect type !");
            }
            
        }

        /// <summary>
        /// A new row starts as an inactive blur with radius 0. Adding a row therefore reassigns
        /// EditedEffects but leaves its contents the same.
        /// </summary>
        protected override IFWEffectEdition CreateNewSourceCollectionItem()
        {
            return new IFWEffectEdition() { IsActive = false, Effect = new IFWBlurEffectDefinitionVM() { Radius = 0 } };
        }

        protected override void ReleaseEditor(Control refEditor)
        {
        }

        /// <summary>
        /// Builds a new collection instead of changing the current one, so that assigning it counts
        /// as a property change. Null rows and inactive rows are left out.
        /// </summary>
        protected void UpdateEffectsFromEffectsEditionCollection()
        {
            IFWEffectsCollection editedEffects = new IFWEffectsCollection();
            if (SourceCollection != null)
            {
                foreach (IFWEffectEdition item in SourceCollection)
                {
                    if (item != null && item.IsActive == true)
                    {
                        editedEffects.Add(item.Effect);
                    }
                }
            }

            m_bIgnoreEffectsCollectionChanges = true;
            EditedEffects = editedEffects;
            m_bIgnoreEffectsCollectionChanges = false;
        }

        protected void UpdateEffectsEditionCollectionFromEffects()
        {
            IFWObservableCollection<IFWEffectEdition> sourceCollection = new IFWObservableCollection<IFWEffectEdition>();
            // A null EditedEffects produces an empty row list, not a null one.
            if (EditedEffects != null)
            {
                // Starts with all five editable types and strikes off each type once as it is met
                // in EditedEffects; the types left over are appended as inactive defaults. For
                // example, EditedEffects = [Sepia, Blur] gives the active rows Sepia and Blur,
                // followed by inactive Grayscale, HueRotate and Brightness.
                List<Type> availableEffectTypes = new List<Type>();
                availableEffectTypes.Add(typeof(IFWBlurEffectDefinitionVM));
                availableEffectTypes.Add(typeof(IFWGrayscaleEffectDefinitionVM));
                availableEffectTypes.Add(typeof(IFWSepiaEffectDefinitionVM));
                availableEffectTypes.Add(typeof(IFWHueRotateEffectDefinitionVM));
                availableEffectTypes.Add(typeof(IFWBrightnessEffectDefinitionVM));

                foreach (IFWAbstractEffectDefinitionVM item in EditedEffects)
                {
                    if (item != null)
                    {
                        IFWEffectEdition effectEdition = new IFWEffectEdition();
                        effectEdition.IsActive = true;
                        // The row refers to the same effect instance that EditedEffects holds; it
                        // is not a copy.
                        effectEdition.Effect = item;
                        sourceCollection.Add(effectEdition);
                        availableEffectTypes.Remove(item.GetType());
                    }
                }

                foreach (Type effectType in availableEffectTypes)
                {
                    IFWEffectEdition effectEdition = new IFWEffectEdition();
                    effectEdition.IsActive = false;
                    // Each listed type is built with its public parameterless constructor, so that
                    // constructor sets the default value.
                    effectEdition.Effect = Activator.CreateInstance(effectType) as IFWAbstractEffectDefinitionVM;
                    sourceCollection.Add(effectEdition);
                }
            }

            // Assigning SourceCollection still runs the base handler, which recreates every
            // editor. Only the write-back to EditedEffects is suppressed.
            m_bIgnoreEffectsEditionCollectionChanges = true;
            SourceCollection = sourceCollection;
            m_bIgnoreEffectsEditionCollectionChanges = false;
        }

        #endregion
    }
}

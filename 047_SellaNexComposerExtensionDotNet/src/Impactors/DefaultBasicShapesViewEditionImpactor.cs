/*
 * Shows the BorderColor editor only while the shape's Visual "Outline thickness" is above zero.
 * Unlike the sibling impactors, it implements IPropertiesViewImpactor directly. Initialize
 * therefore stores the composite and panel itself, then looks up the thickness property,
 * subscribes and applies the rule once. Clear drops both references and unsubscribes.
 */
using System;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Impactors;

namespace SellaNex.Composer.Extension.DotNet.Impactors
{
    public class DefaultBasicShapesViewEditionImpactor : IPropertiesViewImpactor
    {
       public DesignLocalCompositeVM Composite
        {
            get;
            set;
        }

        public PropertiesViewVM PropertiesView
        {
            get;
            set;
        }


        public DesignPropertyVM OutlineThicknessProperty
        {
            get;
            set;
        }


        #region Initialize

        public virtual void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            this.Composite = refComposite;
            this.PropertiesView = refPropertiesView;

            // Uses the Composite assigned just above, so the two assignments must stay first.
            OutlineThicknessProperty = Composite.GetProperty("Visual", "Outline thickness");

            if (OutlineThicknessProperty != null)
            {
                OutlineThicknessProperty.ValueChanged += OnOutlineThicknessValueChanged;
                UpdateOutlineThicknessDependencies();
            }

        }


        public virtual void Clear()
        {
            Composite = null;
            PropertiesView = null;

            if (OutlineThicknessProperty != null)
            {
                OutlineThicknessProperty.ValueChanged -= OnOutlineThicknessValueChanged;
                OutlineThicknessProperty = null;
            }
        }

        #endregion

        #region Outline dependencies

        protected void OnOutlineThicknessValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // A null new value is ignored, leaving BorderColor as it was.
            if (args.NewValue != null)
            {
                UpdateOutlineThicknessDependencies();
            }
        }

        protected void UpdateOutlineThicknessDependencies()
        {
            if (OutlineThicknessProperty != null)
            {
                // Convert.ToInt32 accepts any convertible value and turns null into 0. A
                // fractional thickness rounds to even, so 0.4 and 0.5 both become 0 and hide the
                // border colour, while 1.5 becomes 2 and shows it.
                int thickness = Convert.ToInt32(OutlineThicknessProperty.CurrentValue);

                bool outlineOn = thickness > 0;

                NamedValueViewVM refProperty = PropertiesView.GetPropertyEditor("BorderColor");
                if (refProperty != null)
                    refProperty.IsVisible = outlineOn;
            }
        }

        #endregion
    }
}

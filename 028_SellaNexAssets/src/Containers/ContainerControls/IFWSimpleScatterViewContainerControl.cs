/*
 * A plain manipulable scatter view container for IFWSimpleScatterViewContainerVM, with its own
 * default style, touch manipulation switched on, and an IFWCaptureThief that lives from
 * construction until Dispose.
 */
using System.Windows;
using SellaNex.Assets.Attributes;
using SellaNex.Controls.Common;

namespace SellaNex.Assets.Containers.ContainerControls
{
    /// <summary>
    /// Describes the Scatter View Simple Container
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWSimpleScatterViewContainerVM))]
    public class IFWSimpleScatterViewContainerControl : IFWAbstractManipulableScatterViewContainerControl
    {
        protected IFWCaptureThief m_refCaptureThief;

        static IFWSimpleScatterViewContainerControl()
        {
            var type = typeof(IFWSimpleScatterViewContainerControl);
            DefaultStyleKeyProperty.OverrideMetadata(type,new FrameworkPropertyMetadata(type));
        }

        public IFWSimpleScatterViewContainerControl()
        {
            // The capture thief is created per instance and disposed once in Dispose, which nulls
            // the field before calling the base.
            m_refCaptureThief = new IFWCaptureThief(this);
            IsManipulationEnabled = true;
        }

        public override void Dispose()
        {
            if (m_refCaptureThief != null)
            {
                m_refCaptureThief.Dispose();
                m_refCaptureThief = null;
            }
            base.Dispose();
        }
    }
}

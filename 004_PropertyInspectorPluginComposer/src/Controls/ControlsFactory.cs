/*
 * A control that shows an editor for the value in Content and reuses editor instances across all
 * such controls. When Content changes, PropertyTemplateSelector picks a DataTemplate. The control
 * then pops an idle instance built from that template, or loads a new one, and places it in the
 * Border named ContentContainer from its own control template. On Unloaded the instance is taken
 * out of the Border and pushed onto a static pool kept per template. Loaded builds again if
 * Content is still set. The selector looks up editors by the value's type, then its base types,
 * then two fallback keys.
 */
using SellaNex.Composer.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PropertyInspector.Plugin.Composer.Controls
{
    public class ControlsFactory : System.Windows.Controls.Control
    {
        #region Content Property

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                "Content",
                typeof(object),
                typeof(ControlsFactory),
                new UIPropertyMetadata(null, OnContentChanged));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void OnContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ControlsFactory cf = (ControlsFactory)o;
            cf.OnContentChanged(e.NewValue);
        }
        #endregion
        /// <summary>
        /// These fields are static, so one selector and one pool of idle editors serve every
        /// instance. Each pool is a stack, so the editor returned last is the first one reused.
        /// </summary>
        private static PropertyTemplateSelector m_tplSelector = new PropertyTemplateSelector();
        private static Dictionary<DataTemplate, Stack<DependencyObject>> m_TemplateToControlPool = new Dictionary<DataTemplate, Stack<DependencyObject>>();
        private DependencyObject m_currentControl = null;
        private DataTemplate m_currentTemplate = null;
        /// <summary>
        /// This is set in OnApplyTemplate. Content can change before the template is applied, so
        /// isContentLoaded records that an editor is waiting to be placed.
        /// </summary>
        private Border m_refBd = null;
        private bool isContentLoaded = false;

        static ControlsFactory()
        {
            // This makes the default style be looked up by this type, and that style supplies the
            // template containing ContentContainer.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlsFactory), new FrameworkPropertyMetadata(typeof(ControlsFactory)));
        }

        private void OnContentChanged(object newValue)
        {
            m_currentTemplate = m_tplSelector.SelectTemplate(newValue, this);

            // If no template fits the value, the method stops here. The previous editor stays in
            // the Border, and because m_currentTemplate is now null it is not pooled on unload.
            if (m_currentTemplate == null)
            {
                return;
            }

            // An editor replaced by new Content is dropped rather than pushed to the pool; only
            // Unloaded returns editors to the pool.
            m_currentControl = null;

            if (m_TemplateToControlPool.ContainsKey(m_currentTemplate))
            {
                Stack<DependencyObject> pool = m_TemplateToControlPool[m_currentTemplate];
                if (pool.Count > 0)
                {
                    m_currentControl = pool.Pop();
                }
            }

            if (m_currentControl == null)
            {
                m_currentControl = m_currentTemplate.LoadContent();
            }

            if (m_currentControl != null)
            {
                isContentLoaded = true;
                if (m_refBd != null)
                {
                    m_refBd.Child = m_currentControl as UIElement;
                }
            }
        }

        public ControlsFactory()
        {
            this.Unloaded += ControlsFactory_Unloaded;
            this.Loaded += ControlsFactory_Loaded;
        }

        private void ControlsFactory_Loaded(object sender, RoutedEventArgs e)
        {
            // After an unload the editor went back to the pool, so reloading with the same Content
            // takes one again, possibly the same instance.
            if (m_currentControl == null && Content != null)
            {
                OnContentChanged(Content);
            }
        }

        private void ControlsFactory_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_currentTemplate == null ||
                m_currentControl == null)
            {
                return;
            }

            Stack<DependencyObject> pool;
            if (m_TemplateToControlPool.ContainsKey(m_currentTemplate))
            {
                pool = m_TemplateToControlPool[m_currentTemplate];
            }
            else
            {
                pool = new Stack<DependencyObject>();
                m_TemplateToControlPool.Add(m_currentTemplate, pool);
            }

            // The editor must be detached because a UIElement can have only one visual parent;
            // otherwise another instance could not make it a Border child.
            m_refBd.Child = null;
            pool.Push(m_currentControl);
            m_currentControl = null;
            m_currentTemplate = null;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_refBd = GetTemplateChild("ContentContainer") as Border;

            if (isContentLoaded)
            {
                m_refBd.Child = m_currentControl as UIElement;
            }
        }
    }

    public class PropertyTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            NamedValueEditor editorItem = item as NamedValueEditor;
            if (editorItem != null)
            {
                FrameworkElement feContainer = container as FrameworkElement;
                if (feContainer == null)
                {
                    // Without a FrameworkElement no resource lookup is possible. The base
                    // DataTemplateSelector returns null, so no editor is chosen.
                    return base.SelectTemplate(editorItem.EditionValue, container);
                }
                return FindDataTemplate(editorItem, feContainer);
            }
            return null;
        }

        private DataTemplate FindDataTemplate(NamedValueEditor property, FrameworkElement element)
        {
            DataTemplate res = null;
            if (property != null && property.Definition != null && property.Definition.ValueType != null && property.Definition.ValueType.SystemType != null)
            {
                Type type = property.Definition.ValueType.SystemType;
                Type currentType = type;

                // According to the type, try to find the correct editor
                res = TryFindDataTemplate(element, currentType);
                // Example: for Int32 the keys tried are Int32, then ValueType, then Object,
                // stopping at the first match. A template keyed by Object would therefore catch
                // every type before the string keys are tried.
                for (; res == null && currentType.BaseType != null; )
                {
                    currentType = currentType.BaseType;
                    res = TryFindDataTemplate(element, currentType);
                }

                if (res == null)
                {
                    // Only a TypeConverterAttribute declared on the type itself counts, because
                    // inherited attributes are excluded. Such types get the "complexe" template,
                    // and all others get "default".
                    if (type.GetCustomAttributes(typeof(TypeConverterAttribute), false).Length > 0)
                        res = TryFindDataTemplate(element, "complexe");
                    else
                        res = TryFindDataTemplate(element, "default");
                }
            }
            return res;
        }

        private static DataTemplate TryFindDataTemplate(FrameworkElement element, object dataTemplateKey)
        {
            // The key is first tried as given through the element's resource scope. It is then
            // tried wrapped in a ComponentResourceKey tied to the assembly of
            // PropertiesPanelContentVM, the form used for theme-level resources.
            object dt = element.TryFindResource(dataTemplateKey);
            if (dt == null)
            {
                dataTemplateKey = new ComponentResourceKey(typeof(PropertyInspector.Plugin.Composer.ViewModel.PropertiesPanelContentVM), dataTemplateKey);
                dt = element.TryFindResource(dataTemplateKey);
            }

            return dt as DataTemplate;
        }
    }
}

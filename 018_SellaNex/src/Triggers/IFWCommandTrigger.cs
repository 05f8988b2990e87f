/*
 * Runs its trigger actions when a chosen command is executed with the associated element in its
 * route. On attach, outside design mode and only if Command is already set, it adds a
 * CommandBinding for that command to the element. It keeps both the binding and the element so
 * detaching can remove that same binding. Command is read once, so setting it after attach adds no
 * binding.
 */
using SellaNex.MGRE.Gestures;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SellaNex.Triggers
{
	public class IFWCommandTrigger : TriggerBase<DependencyObject>
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
			"Command",
			typeof(ICommand),
			typeof(IFWCommandTrigger),
			new FrameworkPropertyMetadata(null)
		);

		public ICommand Command
		{
			get { return (ICommand)this.GetValue(CommandProperty); }
			set { this.SetValue(CommandProperty, value); }
		}

		private CommandBinding m_refCommandBinding = null;
		private FrameworkElement m_refAssociatedElement = null;

		protected override void OnAttached()
		{
			base.OnAttached();
			// When the associated object is not a FrameworkElement, no binding is made and the
			// trigger never fires.
			if (!DesignerProperties.GetIsInDesignMode(this) && this.Command != null)
			{
				// Warning : we trust the association of interactivity on a frameworkElement
				this.m_refAssociatedElement = this.AssociatedObject as FrameworkElement;
				if (this.m_refAssociatedElement != null)
				{
					this.m_refCommandBinding = new CommandBinding(this.Command, new ExecutedRoutedEventHandler(this.ExecuteCommand));
					this.m_refAssociatedElement.CommandBindings.Add(this.m_refCommandBinding);
				}
			}
		}

		protected override void OnDetaching()
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				if (this.m_refAssociatedElement != null)
				{
					// Warning : we trust the association of interactivity on a frameworkElement
					if (this.m_refAssociatedElement.CommandBindings.Contains(this.m_refCommandBinding))
						this.m_refAssociatedElement.CommandBindings.Remove(this.m_refCommandBinding);
					this.m_refAssociatedElement = null;
				}
			}

			base.OnDetaching();
		}

		/// <summary>
		/// The command's parameter is passed through to the actions.
		/// </summary>
		void ExecuteCommand(object sender, ExecutedRoutedEventArgs e)
		{
			this.InvokeActions(e.Parameter);
		}
	}
}

/*
 * Routes undo and redo requests to a separate UndoManager kept for each PresentationModel, so
 * every open presentation has its own history. A presentation must first pass through
 * RegisterPresentationModel, which creates its manager and subscribes to that manager's
 * UndoStackModified. Every other per-presentation method looks the manager up and, for an
 * unregistered presentation, does nothing and returns false or an empty string. Each manager's
 * notifications are raised again from this service with the presentation as the parameter, so
 * listeners subscribe once here rather than once per manager. UnregisterPresentationModel reverses
 * registration and disposes the manager.
 */
using System;
using System.Collections.Generic;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.Events;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SellaNex.Composer.Services
{
	public class UndoManagerService : IFWDisposableObject, IUndoManagerService
	{
		public IIFWServicesLocator ServicesLocator { get; set; }

		/// <summary>
		/// Raised when any registered manager reports a change to its stacks, and again when a
		/// presentation is unregistered. The parameter says which presentation's undo state to
		/// refresh.
		/// </summary>
		public event EventHandler<IFWGenericEventArgs<PresentationModel>> UndoStackModified;

		protected void RaiseUndoStackModified( PresentationModel refPresentation )
		{
			if ( UndoStackModified != null )
				UndoStackModified( this, new IFWGenericEventArgs<PresentationModel>( refPresentation ) );
		}

		#region members
		//Dictionary containing one UndoManager for each PresentationModel
		protected Dictionary<PresentationModel, UndoManager> m_mapPresentationToUndoManager;
		private ISelectionService m_refSelectionService;
		#endregion


		/// <summary>
		/// Leaves ServicesLocator null; only the overload that takes a locator resolves the
		/// selection service.
		/// </summary>
		public UndoManagerService()
		{
			m_mapPresentationToUndoManager = new Dictionary<PresentationModel, UndoManager>();
		}

		/// <summary>
		/// Constructs a new UndoManagerService.
		/// </summary>
		public UndoManagerService( IIFWServicesLocator refServicesLocator )
			: this()
		{
			ServicesLocator = refServicesLocator;
			m_refSelectionService = ServicesLocator.Resolve<ISelectionService>();

		}
	
		/// <summary>
		/// Passes a manager's notification on unchanged, keeping the presentation carried in
		/// e.Param.
		/// </summary>
		protected void OnUndoManagerUndoStackModified( object sender, IFWGenericEventArgs<PresentationModel> e )
		{
			RaiseUndoStackModified( e.Param );
		}

		#region Public methods
		/// <summary>
		/// Registers a presentation model in the UndoManagerService and starts an UndoManager associated with it.
		/// </summary>
		/// <param name="refPresentation"> The presentation model on which to register.</param>
		/// <returns>True if registering went well. False if the presentation was already registered.</returns>
		public bool RegisterPresentationModel( PresentationModel refPresentation )
		{
			// A presentation that is already registered returns false and keeps its existing
			// manager, so its undo history is not reset. Dictionary throws ArgumentNullException
			// on a null key, so a null presentation fails here and in every lookup.
			if ( !m_mapPresentationToUndoManager.ContainsKey( refPresentation ) )
			{
				UndoManager refUndoManager = new UndoManager( refPresentation );
				m_mapPresentationToUndoManager[ refPresentation ] = refUndoManager;

				refUndoManager.UndoStackModified += new EventHandler<IFWGenericEventArgs<PresentationModel>>( OnUndoManagerUndoStackModified );

				return true;
			}
			else
				return false;
		}

		public void EnableOneRecordMode( PresentationModel refPresentation, string globalDescription )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			if ( refUndoManager != null )
			{
				refUndoManager.EnableOneRecordMode( globalDescription );
				return;
			}
		}


		public void DisableOneRecordMode( PresentationModel refPresentation, INamedModel afterSelectedAsset )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			if ( refUndoManager != null )
			{
				refUndoManager.DisableOneRecordMode( afterSelectedAsset );
				return;
			}
		}

		public void CancelLastAction( PresentationModel presentationModel )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( presentationModel );

			if ( refUndoManager != null )
			{
				refUndoManager.CancelLastAction();
				return;
			}
		}

		/// <summary>
		/// Unregisters a presentation model from the UndoManagerService and disposes of the UndoManager associated with it.
		/// </summary>
		/// <param name="refPresentation"> The presentation model on which to unregister.</param>
		/// <returns>True if unregistering went well. False if the presentation was not registered.</returns>
		public bool UnregisterPresentationModel( PresentationModel refPresentation )
		{
			if ( m_mapPresentationToUndoManager.ContainsKey( refPresentation ) )
			{
				UndoManager refUndoManager = m_mapPresentationToUndoManager[ refPresentation ];
				// A freshly built delegate still removes the earlier subscription, because
				// delegate equality compares target and method. Unsubscribing before Dispose stops
				// anything the manager raises while disposing from being passed on.
				refUndoManager.UndoStackModified -= new EventHandler<IFWGenericEventArgs<PresentationModel>>( OnUndoManagerUndoStackModified );
				refUndoManager.Dispose();
				m_mapPresentationToUndoManager.Remove( refPresentation );

				// Raised after removal, so listeners that query now get false or "" for this
				// presentation.
				RaiseUndoStackModified( refPresentation );

				return true;
			}
			else
				return false;
		}


		public bool StartPresentationModelActionsRecording( PresentationModel refPresentation,
															string strDescription,
															List<AbstractModel> lstSelectionOnUndo = null,
															bool bAggregateToPreviousRecording = false )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			// Returns false for an unregistered presentation without calling anything. Otherwise
			// the optional arguments go to the manager unchanged.
			return refUndoManager != null && refUndoManager.StartPresentationModelActionsRecording( strDescription,
																									lstSelectionOnUndo,
																									bAggregateToPreviousRecording );
		}

		public bool StopPresentationModelActionsRecording( PresentationModel refPresentation, INamedModel afterSelectedAsset = null )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			// Returns false when the presentation is unregistered; otherwise the manager's own
			// result is returned.
			return refUndoManager != null && refUndoManager.StopPresentationModelActionsRecording( afterSelectedAsset );
		}

		public bool GetUndoDescription( PresentationModel refPresentation, out string strDescription )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );
			// The out parameter must be assigned before the && can short-circuit, so an
			// unregistered presentation yields false with an empty description.
			strDescription = "";

			return refUndoManager != null && refUndoManager.GetUndoDescription( refPresentation, out strDescription );
		}


		public bool GetRedoDescription( PresentationModel refPresentation, out string strDescription )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );
			// Same pattern as GetUndoDescription: an unregistered presentation gets false and "".
			strDescription = "";

			return refUndoManager != null && refUndoManager.GetRedoDescription( refPresentation, out strDescription );
		}


		public string GetUndoStackDescription( PresentationModel refPresentation )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			if ( refUndoManager != null )
				return refUndoManager.GetUndoStackDescription( refPresentation );

			// Returns an empty string rather than null for an unregistered presentation, so
			// callers can use the result directly.
			return "";
		}
		
		public string GetRedoStackDescription( PresentationModel refPresentation )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			if ( refUndoManager != null )
				return refUndoManager.GetRedoStackDescription( refPresentation );

			return "";
		}

		/// <summary>
		/// Returns false when nothing is registered; otherwise returns the manager's own result.
		/// </summary>
		public bool Undo( PresentationModel refPresentation )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );
			if ( refUndoManager != null )
			{
				return refUndoManager.Undo();
			}
			return false;
		}

		public bool Redo( PresentationModel refPresentation )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );
			if ( refUndoManager != null )
			{
				return refUndoManager.Redo();
			}

			return false;
		}

		/// <summary>
		/// Clearing, enabling and disabling are silently ignored for unregistered presentations.
		/// </summary>
		public void ClearUndoRedoStacks( PresentationModel refPresentation )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			if ( refUndoManager != null )
				refUndoManager.ClearUndoRedoStacks();
		}

		public void EnableUndoManagement( PresentationModel refPresentation )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			if ( refUndoManager != null )
				refUndoManager.EnableUndoManagement();
		}

		public void DisableUndoManagement( PresentationModel refPresentation )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( refPresentation );

			if ( refUndoManager != null )
				refUndoManager.DisableUndoManagement();
		}

		/// <summary>
		/// Does a ContainsKey check and then an indexer read. It returns null for an unknown
		/// presentation, and every public method treats null as "do nothing".
		/// </summary>
		private UndoManager GetUndoManagerForPresentation( PresentationModel refPresentation )
		{
			if ( m_mapPresentationToUndoManager.ContainsKey( refPresentation ) )
				return m_mapPresentationToUndoManager[ refPresentation ];
			else
				return null;
		}

		public bool IsPerformingUndoRedo( PresentationModel pModel )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( pModel );
			// An unregistered presentation reports false rather than throwing; IsRecordingAction
			// below follows the same rule.
			return refUndoManager != null && refUndoManager.IsPerformingUndoRedo;
		}

		public bool IsRecordingAction( PresentationModel pModel )
		{
			UndoManager refUndoManager = GetUndoManagerForPresentation( pModel );
			return refUndoManager != null && refUndoManager.IsRecordingAction;
		}

		#endregion
	}
}

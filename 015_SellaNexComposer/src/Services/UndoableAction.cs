/*
 * Groups the cells recorded for one user action, with its description, creation time and the
 * selections before and after it, and replays them as a unit. Undo runs the cells newest first and
 * Redo oldest first, so each cell meets the model state it was recorded against; both stop at the
 * first cell that returns false and report false, leaving cells already processed in their new
 * state.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Xml;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SellaNex.Composer.Services
{
    public class UndoableAction
    {
        public DateTime Time
        {
            get;
            protected set;
        }

        public string Description
        {
            get;
            protected set;
        }

        public List<AbstractActionCell> ActionCells
        {
            get;
            protected set;
        }

        public List<AbstractModel> BeforeSelectedItems
        {
            get;
            set;
        }

        public List<AbstractModel> AfterSelectedItems
        {
            get;
            set;
        }

        public UndoableAction(string strDescription)
        {
            // The time is fixed when the action is created, not when cells are added.
            Time = DateTime.Now;
            Description = strDescription;
            ActionCells = new List<AbstractActionCell>();
        }

        public bool Undo()
        {
            // Reverse works on a copy, leaving ActionCells in recorded order. Example: cells A, B,
            // C are undone as C, B, A.
            foreach (AbstractActionCell refActionCell in ActionCells.Select(item => item).Reverse().ToList())
            {
                if(!refActionCell.Undo())
                    return false;
            }
            return true;
        }

        public bool Redo()
        {
            foreach (AbstractActionCell refActionCell in ActionCells)
            {
                if (!refActionCell.Redo())
                    return false;
            }
            return true;
        }
    }

}

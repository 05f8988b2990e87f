/*
 * Exception whose public fields describe a message box to show; its Message field hides
 * Exception.Message, which keeps the default text.
 */
using System;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Composer.Services
{
    public class PhotoshopImporterException : Exception
    {
        public string Title;
        public string Message;
        public string Icon;
        public MessageBoxDetails Details;
        public MessageBoxAction[] Actions;

        public PhotoshopImporterException() { }
    }
}

/*
 * Holds the outcome of opening a project: a success flag, return code, file path, exception, model
 * and signature data.
 */
using SellaNex.Cryptography;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Visuals;
using System;

namespace SellaNex.Presentation.Model.Helpers
{
    public class OpenProjectResult
    {
        /// <summary>
        /// No code ties this flag to ReturnCode or Exception, so each is set independently of the
        /// others.
        /// </summary>
        public bool IsSuccess { get; set; }
        public string FilePath { get; set; }
        public Exception Exception { get; set; }
        public OpenProjectReturnCode ReturnCode { get; set; }
        public PresentationModel PresentationModel { get; set; }
        public IFWSignatureData SignatureData { get; set; }
    }
}

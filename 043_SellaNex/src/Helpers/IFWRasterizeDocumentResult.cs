/*
 * Immutable result types for external process runs and document rendering. IFWProcessTaskResult
 * carries the exit code, status and captured error and output text; a normal exit fills all four,
 * while a failed start gives exit code 0 and null texts. IFWRasterizeDocumentResult adds the
 * source document and bitmap strings, and IFWAsyncDocumentPageRenderResult reports one page render
 * with a success flag and exception.
 */
using System;

namespace SellaNex.Helpers
{
    public class IFWProcessTaskResult
    {
        public Int32 ExitCode { get; private set; }
        public IFWProcessStatus Status { get; private set; }
        public String ErrorData { get; private set; }
        public String OutputData { get; private set; }

        public IFWProcessTaskResult(Int32 exitCode, IFWProcessStatus status, String errorData, String outputData)
        {
            this.Status = status;
            this.ExitCode = exitCode;
            this.ErrorData = errorData;
            OutputData = outputData;
        }
    }

    public class IFWRasterizeDocumentResult : IFWProcessTaskResult
    {
        public Uri DocumentUri { get; private set; }
        public String[] Bitmaps { get; private set; }

        /// <summary>
        /// Process fields go to the base constructor; the bitmap array reference is stored as
        /// given.
        /// </summary>
        public IFWRasterizeDocumentResult(Uri documentUri, String[] bitmaps, Int32 exitCode, IFWProcessStatus status, String errorData, String outputData)
            : base(exitCode, status, errorData, outputData)
        {
            DocumentUri = documentUri;
            Bitmaps = bitmaps;
        }
    }

    public class IFWAsyncDocumentPageRenderResult
    {
        public Uri DocumentSource { get; private set; }
        public Uri RenderedImage { get; private set; }
        public Boolean Succeed { get; private set; }
        public Exception Exception { get; private set; }

        public IFWAsyncDocumentPageRenderResult(Uri documentSource, Uri renderedImage, Boolean succeed, Exception exception)
        {
            Exception = exception;
            Succeed = succeed;
            RenderedImage = renderedImage;
            DocumentSource = documentSource;
        }
    }
}

/*
 * Appends analytics events as comma-separated rows to Statistics.csv. The file goes in the runtime
 * service's local path when the services locator offers one, and otherwise resolves against the
 * current directory. The writer opens lazily in StartSession or the first Log, stays open with
 * auto-flush, and closes in StopSession. Each row is a local timestamp, then space, target,
 * trigger and value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Analytics;

namespace SellaNex.ServicesLocator.Analytics
{
	public class IFWSimpleAnalyticsService : IIFWSimpleAnalyticsServices
	{
		public virtual IIFWServicesLocator ServicesLocator
		{
			get
			{
				return m_refServicesLocator;
			}
			set
			{
				m_refServicesLocator = value;
			}
		}

		public void StartSession()
		{
			CreateOutputFile();
		}

		public void StopSession()
		{
			if (output != null)
			{
				output.Close();
				output = null;
			}
		}

		public void Log(string strSpace, string strTarget, string strTrigger, string value)
		{
			// Reopening here lets Log work without StartSession or after StopSession; the writer
			// appends, so earlier rows stay.
			if (output == null)
				CreateOutputFile();

			CsvRow row = new CsvRow();
			row.Add(DateTime.Now.ToString());
			row.Add(strSpace);
			row.Add(strTarget);
			row.Add(strTrigger);
			row.Add(value);

			output.WriteRow(row);
		}

		public void SimpleLog(string value)
		{
			Log(string.Empty, string.Empty, string.Empty, value);
		}

		private void CreateOutputFile()
		{
			if (output == null)
			{
				string path = "";

				// Without a runtime service only the bare file name is used.
				if (this.ServicesLocator.HasService<IIFWRuntimeService>())
				{
					path = this.ServicesLocator.Resolve<IIFWRuntimeService>().RuntimeLocalPath;
					path += "\\";
				}

                path += "Statistics.csv";

				Helpers.IFWLoggerHelper.WriteGeneralEntry(this.ServicesLocator, "Log analytics to " + path, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);

				// AutoFlush puts each row on disk as soon as it is written, not at StopSession.
				output = new CsvFileWriter(path);
				output.AutoFlush = true;

				CsvRow row = new CsvRow();
				row.Add(DateTime.Now.ToString());
				row.Add("Space");
				row.Add("Target");
				row.Add("Trigger");
				row.Add("Value");
			}
		}

		private CsvFileWriter output;
		protected IIFWServicesLocator m_refServicesLocator;
	}

	internal class CsvRow : List<string>
	{
		public string LineText { get; set; }
	}

	internal class CsvFileWriter : StreamWriter
	{
		/// <summary>
		/// The true argument opens the file in append mode and creates it if absent.
		/// </summary>
		public CsvFileWriter(string filename)
			: base(filename, true)
		{
		}

		public void WriteRow(CsvRow row)
		{
			StringBuilder builder = new StringBuilder();
			bool firstColumn = true;
			// Example: values t, a"b and x,y become the line t,"a""b","x,y".
			foreach (string value in row)
			{
				// Add separator if this isn't the first value
				if (!firstColumn)
					builder.Append(',');
				// Implement special handling for values that contain comma or quote
				// Enclose in quotes and double up any double quotes
				if (value.IndexOfAny(new char[] { '"', ',' }) != -1)
					builder.AppendFormat("\"{0}\"", value.Replace("\"", "\"\""));
				else
					builder.Append(value);
				firstColumn = false;
			}
			row.LineText = builder.ToString();
			WriteLine(row.LineText);
		}
	}
}

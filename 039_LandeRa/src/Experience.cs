/*
 * Holds one package's metadata and its list of resource files, and tracks what must be transferred
 * by setting a status on each file. CompareTo checks this package against another and marks files
 * as added, removed or unchanged, and FilesToAdd and FilesToRemove then read those marks back.
 * MergeWith appends files taken from another package. The published-manifest members keep the
 * files already present remotely in a "<FileNamePath>/<Id>.publish" file: the import marks
 * matching files as exist and the export writes the exist-marked files back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using TeldaRio.Interface.Helpers;

namespace LandeRa
{
	[Serializable]
	public class Experience
	{
		/// <summary>
		/// Cache for TotalSize, where -1 means not yet computed. It is filled on the first read, so
		/// files added or resized after that read are not counted.
		/// </summary>
		long _toalSize = -1;


		#region "Properties"

		public string Name { get; set; }
		public string DataPath { get; set; }
		public int ApiNumber { get; set; }
		public string Id { get; set; }
		public string FileName { get; set; }
		public string FileNamePath { get; set; }

		public string Url { get; set; }

		public int Size { get; set; }

		public string Snapshot { get; set; }

		/// <summary>
		/// Excluded from XML serialization, so this content does not travel with the serialized
		/// package.
		/// </summary>
		[XmlIgnore()]
		public string IfxContent { get; set; }

		public bool IsReadOnly { get; set; }

		public long TotalSize
		{
			get
			{
				if (_toalSize < 0)
				{
					// An empty list sums to 0, and that 0 is cached like any other value.
					_toalSize = Files.Sum(x => x.Length);
				}
				return _toalSize;
			}
		}

		public List<ExperienceResourceFile> Files = new List<ExperienceResourceFile>();

		#region ManifestProperties

		public string Platform { get; set; }
		public int Height { get; set; }
		public int Width { get; set; }
		public int NbSpaces { get; set; }
		public string CMSDictionaryFilename { get; set; }
		public DateTime LastModificationDate { get; set; }

		#endregion	// ManifestProperties


		#endregion	// "Properties"


		#region Methods

		public Experience()
		{
            // A new instance is stamped with the current UTC time, and CompareTo returns 0 early
            // when two packages carry equal timestamps.
            LastModificationDate = DateTime.UtcNow;
        }



        /// <summary>
        /// Returns the number of files to send, or a negative count of files to delete. A null
        /// destination marks every file added and returns the file count. Equal timestamps return 0
        /// and change no statuses. For example, with source {a, b} and destination {b, c}, where b
        /// is the same on both sides: a is added, c stays removed and 1 is returned. With source
        /// {b}, delta stays 0 and -1 is returned for c. The removed marks sit on the destination's
        /// files, so the destination's FilesToRemove lists them.
        /// </summary>
        public int CompareTo(Experience destination)
		{
			if (destination == null)
			{
				foreach (ExperienceResourceFile sourceFile in Files)
				{
					sourceFile.Status = (int)ExperienceResourceFile._status.added;
				}
				return Files.Count();
			}

			if (this.LastModificationDate == destination.LastModificationDate)
			{
				return 0;
			}

			foreach (ExperienceResourceFile destinationFile in destination.Files)
			{
				destinationFile.Status = (int)ExperienceResourceFile._status.removed;
			}

			int delta = 0;
			ExperienceResourceFile destFile;
			foreach (ExperienceResourceFile sourceFile in Files)
			{
				// Files match on FileName and Path together, and only the first destination match
				// is used.
				destFile = destination.Files.FirstOrDefault(x => x.FileName == sourceFile.FileName && x.Path == sourceFile.Path);
				if (destFile == null)
				{
					// Added file
					sourceFile.Status = (int)ExperienceResourceFile._status.added;
					delta++;
				}
				else
				{
					// The hash is compared only when the length and date already agree.
					if ((destFile.Length != sourceFile.Length) || (destFile.LastModificationDate != sourceFile.LastModificationDate)) 
					{
						// Modifed file
						sourceFile.Status = (int)ExperienceResourceFile._status.added;
						delta++;
					}
					else if (destFile.Hash != sourceFile.Hash)
					{
                        // Modifed file
                        sourceFile.Status = (int)ExperienceResourceFile._status.added;
                        delta++;
                    }
					// The matched destination file leaves the removed set even when the source
					// copy was modified.
					destFile.Status = (int)ExperienceResourceFile._status.unChanged;
				}
			}

            if (delta == 0)
            {
                delta = -destination.Files.Count(x => x.Status == (int)ExperienceResourceFile._status.removed);
            }
            return delta;
		}



		public List<ExperienceResourceFile> FilesToAdd
		{
			get
			{
				return Files.Where(x => x.Status == (int)ExperienceResourceFile._status.added).ToList();
			}
		}

		public List<ExperienceResourceFile> FilesToRemove
		{
			get
			{
				return Files.Where(x => x.Status == (int)ExperienceResourceFile._status.removed).ToList();
			}
		}

		/// <summary>
		/// Appends each file from xp that has no entry here with the same name and path, or whose
		/// length or hash differs. The existing entry is kept, so one name and path can then appear
		/// twice. The same object is shared between both lists. Returns the number appended, or 0
		/// for null.
		/// </summary>
		public int MergeWith(Experience xp)
		{
			if (xp == null)
			{
				return 0;
			}

			int added = 0;

			ExperienceResourceFile thisFile;
			foreach (ExperienceResourceFile xpFile in xp.Files)
			{
				thisFile = Files.FirstOrDefault(x => x.FileName == xpFile.FileName && x.Path == xpFile.Path);
				if (thisFile == null)
				{
					Files.Add(xpFile);
					added++;
				}
				else
				{
					if (xpFile.Length != thisFile.Length)
					{
						Files.Add(xpFile);
						added++;
					}
					else if (xpFile.Hash != thisFile.Hash)
					{
						Files.Add(xpFile);
						added++;
					}
				}
			}

			return added;
		}

		#endregion // Methods

		#region published Manifest

		private string PublishedFileName
		{
			get
			{
				// The published list sits next to the package as "<FileNamePath>/<Id>.publish".
				return string.Format(@"{0}/{1}.publish", FileNamePath, Id);
			}
		}

		public bool PublishedManifestExists
		{
			get
			{
				if (System.IO.File.Exists(PublishedFileName))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Marks a file exist only when its name, path, length and hash all match an entry in the
		/// published list. Returns the sum of those files' lengths, or 0 when there is no published
		/// file.
		/// </summary>
		public long PublishedManifestImport()
		{
			long totalSizeImport = 0;
			
			if (System.IO.File.Exists(PublishedFileName))
			{
				List<ExperienceResourceFile> publishedFiles = IFSXmlSerializer.Deserialize<List<ExperienceResourceFile>>(PublishedFileName);
				foreach (ExperienceResourceFile f in publishedFiles)
				{
					ExperienceResourceFile file = Files.FirstOrDefault(x => x.FileName == f.FileName && x.Path == f.Path && x.Length == f.Length && x.Hash == f.Hash);
					if (file != null)
					{
						file.Status = (int)ExperienceResourceFile._status.exist;
						totalSizeImport += file.Length;
					}

				}
			}

			return totalSizeImport;
		}

		/// <summary>
		/// When no file is marked exist, nothing is written and any earlier published file is left
		/// as it was.
		/// </summary>
		public int PublishedManifestExport()
		{
			List<ExperienceResourceFile> existingFiles = Files.Where(x => x.Status == (int)ExperienceResourceFile._status.exist).ToList();
			if (existingFiles.Count == 0)
			{
				return 0;
			}

			IFSXmlSerializer.Serialize<List<ExperienceResourceFile>>(existingFiles, PublishedFileName);
			return existingFiles.Count;
		}

		public void PublishedManifestDelete()
		{
			if (System.IO.File.Exists(PublishedFileName))
			{
				System.IO.File.Delete(PublishedFileName);
			}
		}

        #endregion // published Manifest

        public string LocalPath
        {
            get;
            set;
        }

        public string LocalTempPath
        {
            get;
            set;
        }
    }
}

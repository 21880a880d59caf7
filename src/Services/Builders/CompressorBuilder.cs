/*
 * Packs the XML payloads in parsed data into a zip and uploads it through QariProxyClient on a
 * background thread. Build stores the data in a field, starts BuildWork and returns an empty list
 * at once, so callers get no results back. BuildWork writes each .xml entry into a fresh temp
 * folder, zips that folder into the temp directory under a name built from the product and serial
 * numbers, uploads the zip, then deletes both. Each stage catches and logs its own exception, and
 * the later stages still run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HP.SSF.Common;
using ICSharpCode.SharpZipLib.Zip;
using VellaTia.Common;

namespace VellaTia.Builders
{
	public class CompressorBuilder : IBuilder<string>
	{
		#region implement
		public Uri EnvironmentUri { get; set; }
		public ProductInstance ProductInstance { get; set; }
		public int? MaxRecordCount { get; set; }
		#endregion implement

		#region IBuilder Members

		public string Name
		{
			get
			{
				return "Compressor";
			}
		}

		ParseData<string> _parseData = null;
		public IEnumerable<object> Build(ParseData<string> parseData)
		{
			_parseData = parseData;
			Thread worker = new Thread(BuildWork);
			worker.Start();
			return new List<object>();
		}
		private void BuildWork()
		{
			ParseData<string> parseData = _parseData;
			// The layout is <temp>/<guid>/ledmfiles, and the guid folder is what the final cleanup
			// deletes.
			string DirPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "ledmfiles");
			DirectoryInfo dirInfo = null;
			// If the folder already exists, dirInfo stays null, so the folder is used but not
			// deleted afterwards.
			if (!Directory.Exists(DirPath))
				dirInfo = Directory.CreateDirectory(DirPath);
			else
				HP.SSF.Common.DebugLog.LogDebugMessage("Directory already Exists.", DebugLog.IndentType.None);

			try
			{
				CreateXmlFiles(parseData, DirPath);
			}
			catch (Exception e)
			{
				HP.SSF.Common.DebugLog.LogDebugMessage(e.ToString(), DebugLog.IndentType.None);
			}

			FastZip zip = new FastZip();
			var zipFileName = CreateFileName(parseData);

			// Used tempPath so it is easy to 
			// cleanup in situations where 
			// it was left behind somewhere
			string zipPath = null;
			try
			{
				var archivePath = Path.GetFullPath(Path.Combine(Path.GetTempPath(), zipFileName));
				// Rejects names that escape the temp folder; for example, a product number of
				// "..\x" resolves to the temp folder's parent. The exception is logged below and
				// zipPath stays null, so the upload step then fails and is logged too.
				if (!IsInsideDirectory(archivePath, Path.GetTempPath()))
					throw new BuilderException("Invalid archive file name: " + zipFileName);
				zipPath = archivePath;
				zip.CreateZip(zipPath, DirPath, true, null);
			}
			catch (Exception e)
			{
				HP.SSF.Common.DebugLog.LogDebugMessage(e.ToString(), DebugLog.IndentType.None);
			}

			try
			{
				QariProxyClient qariProxyClient = new QariProxyClient(EnvironmentUri);
				qariProxyClient.Upload(zipPath);
			}
			catch (Exception e)
			{
				HP.SSF.Common.DebugLog.LogDebugMessage(e.ToString(), DebugLog.IndentType.None);
			}
			finally
			{
				// Runs even if the upload fails, removing the guid folder recursively and the zip
				// if one exists.
				if (dirInfo != null && dirInfo.Parent != null)
					dirInfo.Parent.Delete(true);
				if (zipPath != null && File.Exists(zipPath))
					File.Delete(zipPath);
			}
		}

		private static string CreateFileName(ParseData<string> parseData)
		{
			string productNumber = null;
			string serialNumber = null;

			// The last value of each key across all blocks wins, and keys are matched
			// case-insensitively. A missing key leaves its segment empty; for example, a missing
			// serial number gives "A1__" followed by the UTC time and ".zip".
			foreach (var item in parseData.Values.SelectMany(blocks => blocks))
			{
				switch (item.Key.ToLowerInvariant())
				{
					case "productnumber":
						productNumber = item.Value;
						break;

					case "serialnumber":
						serialNumber = item.Value;
						break;
				}
			}

			var dateNow = DateTime.UtcNow;


			return string.Format("{0}_{1}_{2:yyyy_MM_dd_HH_mm_ss_ff}.zip", productNumber, serialNumber, dateNow);
		}

		private static void CreateXmlFiles(ParseData<string> parseData, string directoryPath)
		{
			var fileNames = new List<string>();

			foreach (var blocks in parseData.Values)
			{
				foreach (var pair in blocks.Where(x => x.Key.ToLowerInvariant().EndsWith(".xml")))
				{
					var fileName = pair.Key;
					var fileData = pair.Value;

					var fullPath = Path.GetFullPath(Path.Combine(directoryPath, fileName));

					if (!IsInsideDirectory(fullPath, directoryPath))
					{
						HP.SSF.Common.DebugLog.LogDebugMessage("Skipped file outside of target directory: " + fileName, DebugLog.IndentType.None);
						continue;
					}

					// Existing files are not overwritten, so with duplicate names the first
					// occurrence wins.
					if (!File.Exists(fullPath))
					{
						using (var sw = File.CreateText(fullPath))
							sw.Write(fileData);

						fileNames.Add(fullPath);
					}
				}
			}
		}

		private static bool IsInsideDirectory(string fullPath, string directoryPath)
		{
			var basePath = Path.GetFullPath(directoryPath);
			// The trailing separator keeps a sibling such as /tmp/dirX from passing as inside
			// /tmp/dir. Case is ignored in the comparison.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}
		#endregion IBuilder Members
	}
}

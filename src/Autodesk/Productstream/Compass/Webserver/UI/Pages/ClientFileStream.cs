/*
 * Turns a client argument string of file paths and switches into something the browser can fetch.
 * Prepare must be called first: readArguments fills the instance state, and then copyFiles either
 * copies a single file to a temporary download file or packs all files into a zip in the export
 * directory. Afterwards createView or createDownload reads the same state (first file name,
 * destination file, file count, similar-file flag) and adds client script that opens the file
 * directly or loads download.aspx. Failures are collected as localized lines in Messages, limited
 * by the error counter, and an instance holds state for one argument string only.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;

using Autodesk.Productstream.Compass.Webserver.ComInterop;
using Autodesk.Productstream.Compass.Webserver.Application;
using Autodesk.Productstream.Compass.Webserver.Request;

namespace Autodesk.Productstream.Compass.Webserver.UI.Pages
{
	public class ClientFileStream
	{
		/// <summary>
		/// Result codes for Prepare and copyFile: negative values are failures and zero or more
		/// means success.
		/// </summary>
		public enum Values : int
		{
			NoArguments = -11,
			MultipleError = -10,
			FormatError = -8,
			Identical = -7,
            DestinationFolderError = -6,
			DestinationFileError = -5,
			SourceError = -4,
			Canceled = -2,
			InvalidArgument = -1,
            Successfull = 0,
            SuccessfullNoCopy = 1
		}

		/// <summary>
		/// Switches are compared against the lowercased token with StartsWith, so any token that
		/// begins with one of these prefixes counts as that switch.
		/// </summary>
		const string noconfirmString = "-noconfirm";
		const string silentString = "-silent";
		const string extString = "-ext";
		const string sourcePathString = "-prefix=";
		const string additionalString = "-additionalfile=";
		const string destinationString = "-destination";
		const string docStructExportString = "docstructexport";
		const string directString = "-direct";
		const string absoluteUrlString = "-absolute";
		/// <summary>
		/// The maximum number of error messages written to Messages; after that only an ellipsis
		/// line is added.
		/// </summary>
		const int _maxErrorCount = 10;

		private int _fileCount;
		private string _firstFileName;
		private string _docStructExport;
		private string _additionalFile;
		private string _destinationPath;
		private string _destinationFile;
		private bool _ignoreExtension;
		private WebUser _user;
		private int _errorCount;
		private bool _direct;
		private bool _absoluteUrl;
		private bool _foundSimilar;
		private string _fileDirectory; //temporary directory for exports
		private BasePage _page;

		public ClientFileStream(WebUser user, string fileDirectory, BasePage page)
		{
			_user = user;
			_fileDirectory = fileDirectory;
			_page = page;
		}

		private string _sourcePath = "";
		private StringCollection _fileNames = new StringCollection();
		private string _messages = "";
		public string Messages
		{
			get
			{
				return _messages;
			}
		}
		/// <summary>
		/// Values above _maxErrorCount are ignored, so the counter never goes past the cap.
		/// </summary>
		private int errorCount
		{
			get
			{
				return _errorCount;
			}

			set
			{
				if (value <= _maxErrorCount)
				{
					_errorCount = value;
				}
			}
		}

		private bool hasSourcePath
		{
			get
			{
				return (_sourcePath != null && _sourcePath.Length != 0);
			}
		}

		private bool hasDocStructExport
		{
			get
			{
				return (_docStructExport != null && _docStructExport.Length != 0);
			}
		}

		private bool hasAdditionalFile
		{
			get
			{
				return (_additionalFile != null && _additionalFile.Length != 0);
			}
		}

		/// <summary>
		/// Parses the arguments and copies unless in direct mode. It returns the temporary file to
		/// download, or an empty string when nothing was copied or parsing failed.
		/// </summary>
		public string Prepare(string arguments, out Values returnValue)
		{
			string downloadfile = "";

			returnValue = readArguments(arguments);
			// Direct mode opens the first file in place, so nothing is copied.
			if (returnValue == Values.Successfull && !_direct)
			{
				returnValue = copyFiles(arguments, out downloadfile,_fileDirectory);
				
			}

			return downloadfile;
		}

		/// <summary>
		/// Reads tokens until GetNextVArg returns null. Once InvalidArgument is set, later tokens
		/// never reset it to success.
		/// </summary>
		private Values readArguments(string argument)
		{
			Values returnValue = Values.Successfull;

			string arg;
			while ((arg = GlobalFunctions.GetNextVArg(ref argument)) != null)
			{
				string original = arg;
				// Only the lowercased copy is used for matching; values are cut from the original
				// so that paths keep their case.
				arg = arg.ToLower();
				// Silent is accepted and has no effect here.
				if (arg.StartsWith(silentString))
				{
					arg = "";
				}
				else if (arg.StartsWith(extString))
				{
					_ignoreExtension = true;
				}
				else if (arg.StartsWith(sourcePathString))
				{
					// The value after "-prefix=" becomes the base folder for zip entries and the
					// relative additional file.
					arg = original.Substring(sourcePathString.Length);
					arg = unqualifyString(arg);
					arg = arg.Trim();

					_sourcePath = arg;
					if (_sourcePath.Length == 0)
					{
						returnValue = Values.InvalidArgument;
					}
					else
					{
						// A trailing separator is added before the marker search, so the IndexOf
						// below always finds a separator after the marker.
						if (!_sourcePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						{
							_sourcePath += Path.DirectorySeparatorChar;
						}

						if (hasSourcePath)
						{
							// A source folder containing the case-sensitive marker
							// "docstructexport" names the zip. For example,
							// C:\t\docstructexport42\ gives _docStructExport =
							// "docstructexport42", and the zip becomes docstructexport42.zip.
							int docStructIndex = _sourcePath.LastIndexOf(docStructExportString);
							if (docStructIndex >= 0)
							{
								int slashIndex = _sourcePath.IndexOf(Path.DirectorySeparatorChar, docStructIndex);
								_docStructExport = _sourcePath.Substring(docStructIndex, slashIndex - docStructIndex);
							}
						}
					}
				}
				else if (arg.StartsWith(directString))
				{
					_direct = true;
				}
				else if (arg.StartsWith(absoluteUrlString))
				{
					_absoluteUrl = true;
				}
				else if (arg.StartsWith(additionalString))
				{
					arg = original.Substring(additionalString.Length);
					arg = unqualifyString(arg);
					arg = arg.Trim();

					if (arg.Length == 0)
					{
						returnValue = Values.InvalidArgument;
					}
					else
					{
						_additionalFile = arg;
					}
				}
				else
				{
					// Any token that is not a switch is a file path with its quotes removed. The
					// first one is kept for direct viewing and for the download alias.
					_fileCount++;
					arg = unqualifyString(original);
					arg = arg.Trim();

					if (_fileCount == 1)
					{
						_firstFileName = arg;
					}

					_fileNames.Add(arg);
				}
			}

			// A string made only of switches is invalid, because there is nothing to deliver.
			if (_fileCount == 0)
			{
				returnValue = Values.InvalidArgument;
			}

			return returnValue;
		}

		/// <summary>
		/// Sends each listed file either into one zip stream or, when there is exactly one name and
		/// no zip is needed, through copyFile to a temporary file. The zip stream is always closed
		/// in finally, and the ACL of the resulting download file is reset at the end.
		/// </summary>
		private Values copyFiles(string arguments, out string downloadfile,string fileDirectory)
		{
            java.util.zip.ZipOutputStream zipstream = null;
			Values returnValue = Values.Successfull;
			try
			{
				_destinationPath = fileDirectory;
				if (_fileCount > 1 || hasSourcePath)
				{
					if (!_destinationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
					{
						_destinationPath += Path.DirectorySeparatorChar;
					}
				}
                downloadfile = "";

				foreach (string file in _fileNames)
				{
                    // A destination failure ends the whole run, because later files would go to
                    // the same place.
                    if (returnValue == Values.DestinationFileError)
                    {
                        break;
                    }
					string[] sourceFiles = null;
					// With -ext, every file that shares the base name is sent. Finding more than
					// one marks the download as a zip for naming.
					if (_ignoreExtension)
					{
						sourceFiles = getSimilarFiles(file);
						if (sourceFiles.Length > 1)
						{
							_foundSimilar = true;
						}
					}
					else
					{
						sourceFiles = new String[] { file };
					}

					// The zip is created once, on the first file. Because the check counts every
					// listed name, either all files go into the zip or the single file is copied
					// as is.
					if (zipstream == null)
					{
						if (_fileNames.Count > 1 || sourceFiles.Length > 1 || hasSourcePath || hasAdditionalFile)
						{
							// An empty name lets CreateTempFileName choose one, and
							// createZipOutputStream then adds .zip. A docstruct name already has
							// the extension.
							string zipFile = hasDocStructExport ? _docStructExport + ".zip" : "";
							zipstream = createZipOutputStream(zipFile, hasDocStructExport, 5,out returnValue,out downloadfile);
							
							if (returnValue == Values.Successfull)
							{
								_destinationFile = downloadfile;
							}
							else
							{
                                handleError(returnValue, file, downloadfile);
							}
						}
					}

					if (returnValue == Values.Successfull)
					{
						for (int i = 0; i < sourceFiles.Length && returnValue != Values.DestinationFileError; i++)
						{
							// Without a zip, the destination is a temporary name in the export
							// folder based on the source file name, and it becomes the download
							// file.
							if (zipstream == null)
							{
								string sourceFile = sourceFiles[i];

								//create default filename when none is selected.
								_destinationFile = _page.CreateTempFileName(fileDirectory, Path.GetFileName(sourceFile));
								
                                returnValue = copyFile(sourceFile, _destinationFile);
								downloadfile = _destinationFile;
							}
							else
							{
								CompassZip compassZip = new CompassZip(_user);

								string sourceFile = sourceFiles[i];
								// Each entry is written with _sourcePath as its base folder.
								compassZip.WriteFileToZip(sourceFile, _sourcePath, zipstream);
							}
						}
					}
				}

				if (zipstream != null && hasAdditionalFile)
				{
					CompassZip compassZip = new CompassZip(_user);
					// A rooted additional file is split into its file name and its own folder. A
					// relative one is taken from the source folder.
					if (Path.IsPathRooted(_additionalFile))
					{
						compassZip.WriteFileToZip(Path.GetFileName(_additionalFile), Path.GetDirectoryName(_additionalFile), zipstream);
					}
					else
					{
						compassZip.WriteFileToZip(_additionalFile, _sourcePath, zipstream);
					}
				}
			}
			finally
			{
				// Closing finishes the zip. A failure to close is only logged, so returnValue can
				// still report success.
				if (zipstream != null)
				{
					try
					{
						zipstream.close();
					}
					catch (java.io.IOException ex)
					{
						GlobalFunctions.logError(_user, "Failed to close output stream: " + zipstream.ToString(), ex);
						zipstream = null;
						GC.Collect();
					}
				}

			}
			Utils.resetAcl(downloadfile, _user);
			return returnValue;
		}

		/// <summary>
		/// Returns every file in the same folder with the same base name. For example,
		/// C:\d\part.dwg matches part.dwg, part.pdf and so on. A relative folder is resolved
		/// against the process's current directory.
		/// </summary>
		private string[] getSimilarFiles(string fileName)
		{
			string directory = Path.GetFullPath(Path.GetDirectoryName(fileName));

			fileName = Path.GetFileNameWithoutExtension(fileName);

			return Directory.GetFiles(directory, fileName + ".*");
		}

		/// <summary>
		/// Trims the input and removes at most one leading and one trailing quote, of either kind
		/// and each on its own, so "a b" becomes a b.
		/// </summary>
		private string unqualifyString(string input)
		{
			input = input.Trim();
			if (input.StartsWith("\"") || input.StartsWith("'"))
			{
				input = input.Substring(1, input.Length - 1);
			}

			if (input.EndsWith("\"") || input.EndsWith("'"))
			{
				input = input.Substring(0, input.Length - 1);
			}
			return input;
		}

        /// <summary>
        /// Adds one localized line per error under a header line that is added on the first call.
        /// Once the cap is reached, each further call appends "..." instead of a message.
        /// </summary>
        private void handleError(Values returnCode, string sourceFile, string destinationFile)
        {
            //error limit
            if (_messages == null || _messages == "")
            {
                _messages = GlobalFunctions.getText("#TxMSG1850", _user, false);
                _messages += "\n";
            }

            const int errorStep = 1;
            if (errorCount == _maxErrorCount)
            {
                _messages += "\n...";
                return;
            }

            string msg = "#Tx";
            // Source, destination and identical-path errors have their own texts; every other code
            // uses the destination-file text.
            switch (returnCode)
            {
                case Values.SourceError:
                    msg += "MSG1797";
                    break;
                case Values.DestinationFileError:
                    msg += "MSG1798";
                    break;
                case Values.Identical:
                    msg += "MSG1844";
                    break;
                default:
                    msg += "MSG1798";
                    break;
            }

            msg = GlobalFunctions.getText(msg, this._user, false);
            //replace file names
            msg = msg.Replace("$(destinationfile)", destinationFile);
            msg = msg.Replace("$(origfile)", sourceFile);

            msg += "\n";

            _messages += msg;

            errorCount += errorStep;
        }

        /// <summary>
        /// Failing to get a temporary name gives DestinationFileError, and failing to open the file
        /// gives DestinationFolderError. In both cases the returned stream is null.
        /// </summary>
        private java.util.zip.ZipOutputStream createZipOutputStream(string zipFile, bool hasExtension, int compressionLevel, out Values returnValue,out string downloadFile)
        {
            java.util.zip.ZipOutputStream returnZipstream = null;
            returnValue = Values.Successfull;
            downloadFile = "";

            try
            {
                downloadFile = _page.CreateTempFileName(_fileDirectory, zipFile);
                
                // hasExtension is true when the caller already supplied a name ending in .zip;
                // otherwise the extension is forced to .zip.
                if (!hasExtension)
                {
                    downloadFile = Path.ChangeExtension(downloadFile, ".zip");
                }
            }
            catch
            {
                returnValue = Values.DestinationFileError;
            }

            if (returnValue == Values.Successfull)
            {
                try
                {
                    java.io.FileOutputStream fileStream = new java.io.FileOutputStream(downloadFile);
                    returnZipstream = new java.util.zip.ZipOutputStream(fileStream);
                    // The level is clamped to the zip range 0 to 9; the only caller passes 5.
                    if (compressionLevel < 0)
                    {
                        compressionLevel = 0;
                    }
                    else
                    {
                        if (compressionLevel > 9)
                        {
                            compressionLevel = 9;
                        }
                    }

                    returnZipstream.setLevel(compressionLevel);
                }
                catch
                {
                    returnValue = Values.DestinationFolderError;
                }
            }

            return returnZipstream;
        }

		/// <summary>
		/// Checks run in order: the source has a name and exists, the destination has a name, the
		/// destination file exists (an empty one is created if needed), and source and destination
		/// differ. Only then is the ACL reset and the file copied with overwrite. Every failure
		/// except FormatError also adds a message through handleError.
		/// </summary>
		private Values copyFile(string sourceFile, string destinationFile)
		{
			Values value = Values.Successfull;

			// Path.GetFileName is empty for a path ending in a separator, so folders are rejected
			// here.
			if (String.IsNullOrEmpty(Path.GetFileName(sourceFile)) || !File.Exists(sourceFile))
			{
				value = Values.SourceError;
                handleError(value, sourceFile, destinationFile);
                return value;
			}

			if (String.IsNullOrEmpty(Path.GetFileName(destinationFile)))
			{
				value = Values.DestinationFileError;
                handleError(value, sourceFile, destinationFile);
                return value;
			}

            if (!File.Exists(destinationFile))
            {
                try
                {
                    using (FileStream outputstream = File.Create(destinationFile))
                    {
                        outputstream.Flush();
                    }
                }
                catch (Exception)
                {
                    value = Values.DestinationFileError;
                    handleError(value, sourceFile, destinationFile);

                    return value;
                }
            }
			
			// Plain string comparison, so two spellings of the same path are not treated as
			// identical.
			if (sourceFile == destinationFile)
			{
                
				value = Values.Identical;
                handleError(value, sourceFile, destinationFile);
                return value;
			}

			try
			{
				//reset file acl to enable copying even to ancient files that has expensive acls
				Utils.resetAcl(destinationFile,_user);

				File.Copy(sourceFile, destinationFile, true);
			}
			catch (UnauthorizedAccessException unauthEx)
			{
				// Access denied is reported as a source problem.
				GlobalFunctions.logError(_user, unauthEx);
				value = Values.SourceError;
                handleError(value, sourceFile, destinationFile);
			}
			catch (IOException ioEx)
			{
				// Any other I/O failure while copying is reported against the destination.
				GlobalFunctions.logError(_user, ioEx);
				value = Values.DestinationFileError;
                handleError(value, sourceFile, destinationFile);
			}
			catch (NotSupportedException notEx)
			{
				// A path format that is not supported is logged but adds no line to Messages.
				GlobalFunctions.logError(_user, notEx);
				value = Values.FormatError;
			}

			return value;

		}

		/// <summary>
		/// Must be called after Prepare. Direct mode opens the first file in a new window;
		/// otherwise a download frame is added.
		/// </summary>
		public void createView(RenderablePage page)
		{
			if (_direct)
			{
				string documentUrl;
				// An absolute URL is used as given; otherwise it is resolved relative to the page.
				if (_absoluteUrl)
				{
					documentUrl = _firstFileName;
				}
				else
				{
					documentUrl = page.ResolveClientUrl(_firstFileName);
				}

				string features = "scrollbars=yes";
				// The tick suffix gives each call a new window name, so a second view does not
				// replace the first.
				page.WindowOpen(documentUrl, "fileviewing" + getUniqueId(), features);
			}
			else
			{
				createDownload(page);
			}
		}

        /// <summary>
        /// The URL carries the temporary file's bare name as the file and a friendly alias as the
        /// saved name, both URL-encoded. For example, a.dwg and b.dwg give the alias a.zip.
        /// </summary>
        public void createDownload(RenderablePage page)
        {
            string documentUrl = "";
            string fileName = Path.GetFileName(_firstFileName);

            // A docstruct export keeps the zip's own name; several files or similar files take the
            // first file's name with .zip.
            if (hasDocStructExport)
            {
                fileName = Path.GetFileName(_destinationFile);
            }
            else if (_fileCount > 1 || _foundSimilar)
            {
                fileName = Path.ChangeExtension(fileName, ".zip");
            }
            string file = Path.GetFileName(_destinationFile);

            file = HttpUtility.UrlEncode(file);

            documentUrl = page.ResolveClientUrl(String.Format("download.aspx?{0}={1}&{2}={3}", RequestDefines.File, file, RequestDefines.Alias, HttpUtility.UrlEncode(fileName)));

            page.AddFrameLoad(page.WebElement.Window, documentUrl, "filedownload" + getUniqueId());
        }

		/// <summary>
		/// Uses the current time in ticks, so calls within the same tick get the same id.
		/// </summary>
		private string getUniqueId()
		{
			return DateTime.Now.Ticks.ToString();
		}
	}
}

/*
 * Serves static files and resolves MIME types from a watched XML configuration. MimeConfiguration
 * lowercases an extension and reads the mimetype attribute of the first element named after it. It
 * caches each answer and drops the whole cache when the watched file changes, is deleted or is
 * renamed. StaticContentHandler first checks that the requested physical file exists. It then sets
 * public caching with Last-Modified and ETag taken from the file, a configurable max age and the
 * content type, and writes the file unless the request is HEAD.
 */
using System;
using System.IO;
using System.Web;
using Autodesk.Productstream.Compass.Webserver.Configuration;
using Autodesk.Productstream.Compass.Webserver.ComInterop;
using System.Configuration;

namespace Autodesk.Productstream.Compass.Webserver {
	public class MimeConfiguration: Configuration.Configuration {
		private int _foundInCache = 0;
		private System.Collections.Specialized.StringDictionary _mappings = new System.Collections.Specialized.StringDictionary();

		public MimeConfiguration( string filePath ): base( filePath ) {
			fileWatcher.Changed += new FileSystemEventHandler( configFileChanged );
			fileWatcher.Deleted += new FileSystemEventHandler( configFileDeleted );
			fileWatcher.Renamed += new RenamedEventHandler( configFileRenamed );
		}

		private void resetMappings() {
			// The dictionary is replaced rather than cleared, so the next lookup for every
			// extension goes back to the configuration document.
			_mappings = new System.Collections.Specialized.StringDictionary();
		}

		private void configFileChanged( object sender, FileSystemEventArgs e ) {
			resetMappings();
		}

		private void configFileDeleted( object sender, FileSystemEventArgs e ) {
			resetMappings();
		}

		private void configFileRenamed( object sender, RenamedEventArgs e ) {
			resetMappings();
		}

		public string getMimeType( string extension ) {
			string result = string.Empty;

			extension = extension.ToLower();
			// One lookup at a time: the mappings and the document are shared by all requests.
			lock( this ) {
				result = _mappings[extension];
				// An empty cached value counts as a miss. An extension that has no mimetype entry
				// is searched in the document again on every call, and null is returned.
				if( result == null || result.Length == 0 ) {
					_foundInCache = 0;
					if( ConfigurationDocument != null ) {
						// The XPath matches an element named exactly as the extension anywhere in
						// the document, e.g. "pdf" selects "//pdf".
						System.Xml.XmlNode node = ConfigurationDocument.SelectSingleNode( "//" + extension );
						if( node != null ) {
							System.Xml.XmlAttribute attr = node.Attributes["mimetype"];
							if( attr != null ) {
								_mappings[extension] = result = attr.Value;
							}
						}
					}
				}
				else if( _foundInCache <= 50 ) {
					// Hits are counted from the last miss. The 50th consecutive hit sets
					// ConfigurationDocument to null and moves the count to 51. After that, hits
					// change nothing until a miss resets the count to 0.
					if( _foundInCache == 50 ) {
						ConfigurationDocument = null;
					}
					_foundInCache++;
				}
			}
			return result;
		}
	}

	public class StaticContentHandler: IHttpHandler {
		/// <summary>
		/// This handles requests on static (Non .aspx) content
		/// </summary>
		/// <param name="context"></param>
		public void ProcessRequest( HttpContext context ) {
			string physicalFileToRead = context.Request.PhysicalPath;
			if( File.Exists( physicalFileToRead ) ) {
				try {
					context.Response.AddFileDependency( physicalFileToRead );
					System.Web.HttpCachePolicy cachePolicy = context.Response.Cache;
					cachePolicy.SetCacheability( System.Web.HttpCacheability.Public );
					cachePolicy.SetLastModifiedFromFileDependencies();
					cachePolicy.SetETagFromFileDependencies();

					string defaultConfigValue = System.Configuration.ConfigurationManager.AppSettings["configuration.static.timeout"];
					int[] configIntValues = new int[] { 0, 0, 0, 0 };
					if( defaultConfigValue != null ) {
						// Up to four ';'-separated parts fill days, hours, minutes and seconds in
						// that order, e.g. "0;12;0;0" gives 12 hours. Any extra parts stay joined
						// to the fourth, which then fails to parse. Missing or unparsable parts
						// stay 0.
						string[] configStringValues = defaultConfigValue.Split( ";".ToCharArray(), configIntValues.Length );
						for( int i = 0; i < configStringValues.Length; i++ ) {
							try {
								configIntValues[i] = Convert.ToInt32( configStringValues[i] );
							}
							catch( Exception ) {
							}
						}
					}
					TimeSpan timeSpan = new TimeSpan( configIntValues[0], configIntValues[1], configIntValues[2], configIntValues[3] );
					// An absent setting, or one whose parts are all zero or unparsable, falls back
					// to seven days.
					if( timeSpan.TotalMilliseconds == 0.0 ) {
						timeSpan = new TimeSpan( 7, 0, 0, 0, 0 );
					}
					cachePolicy.SetMaxAge( timeSpan );

					Utils.setContentType( context, physicalFileToRead );
				}
				catch( Exception e ) {
					// Failures while setting headers are only logged, and the file is still
					// written below.
					GlobalFunctions.logStaticError( e );
				}
				try {
					// HEAD requests get the headers but no body; the method name is compared
					// without regard to case.
					if( string.Compare( context.Request.HttpMethod, "HEAD", true ) != 0 ) {
						context.Response.WriteFile( physicalFileToRead, false );
					}
				}
				catch( Exception e ) {
					GlobalFunctions.logStaticError( e );
				}
			}
			else {
				// A missing file gets status 404, and no body is written here.
				context.Response.StatusCode = 404;
			}
		}

		public bool IsReusable {
			get {
				return true;
			}
		}
	}
}

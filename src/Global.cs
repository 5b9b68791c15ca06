using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/** Principle of Operation of Omni-Crawler
    
    * The crawler works with up to 20 connections and 50 workers simultaneously.
    * The host of the user defined start URL (e.g. http://www.xyz.com/lovely/folder/default.aspx) is the start host.
    * The parameter crawlerDepthMax determines the recursive level.
    
    * All files of the start host will be collected (incrementally) into processURLs_List.
    * Simultaneously all these files will be downloaded from their URL links into files on the user defined local disc folder.
    
    * Image and other binary files will be downloaded, but their links will not be collected.
    * HTML, CSS and JS files will be downloaded and each link (URL) they contain will be
      collected in processURLs_List if a) the link root is the start host and b) if the link has not been processed (downloaded) yet.
    * HTML decendents are e.g. .asp, .aspx, .php etc. They get an additional .html tail on disc.
    
    * Pages whose crawlerDepth exceeds crawlerDepthMax are not downloaded.
    
    * Files will be created on disc at their final disc storage location at a point in time when it is sure that they are processable by the GET response.
    * HTML files will be created on disc in two steps: first in full with their original links, later its links will be changed to
      comply with the final local disk structure. The reconstruction of the links uses the list filesToConvert_List.
    * The links will be rebuilt as links relative to the referring local file.
    * MyPage404*.html files are created on the local disc at the beginning of each new clone procedure.
    
    * The program terminates automatically if all files are downloaded (processed), or when the user aborts.
*/

namespace OmniCrawler
{
    class Global
    {
        internal class WebCrawler : IDisposable
        {
            //--------------------------------------------------------------------------
            // STATIC CONSTRUCTOR
            //--------------------------------------------------------------------------
            static WebCrawler()
            {
                // These are process-wide settings. With 50 workers all requesting the start host
                // and 20 connections per host, up to 30 requests wait for a connection.
                // MaxServicePoints 0 means no limit, and idle connections are dropped after 20
                // seconds.
                ServicePointManager.DefaultConnectionLimit = CONNECTIONS_LIMIT;
                ServicePointManager.MaxServicePoints = 0;
                ServicePointManager.MaxServicePointIdleTime = 20000;

                timerClock = 0;
                timeoutTimer = null;
                timeoutTimer = new Timer(TimeoutTimer_Callback);
                // timerClock counts seconds from type initialization and is never reset; only its
                // distance to a deadline matters. The static field keeps the Timer referenced, so
                // the garbage collector cannot collect it and stop the ticks.
                timeoutTimer.Change(dueTime: 1000, period: 1000);
            }

            internal static bool isTest = false;    // set to true for testing purpose only
            private bool disposed = false;          // needed to distinguish multiple calls

            private const int CONNECTIONS_LIMIT = 20;
            private const int WORKERS_COUNT = 50;
            private const int BINARYBUFFERSIZE = 1024 * 512;

            private const int REGEX_TIMEOUT = 10;   // seconds

            // timeout when HttpWebRequest and HttpWebResponse are used
            // in our concrete case, timeout values are relative to timerClock
            private const uint TIMEOUT_HEAD = 45;   // seconds, (default = 100 seconds)
            /// <summary>
            /// Deadlines are timerClock + 45, in one-second ticks. The deadline is set before
            /// GetResponseAsync, so time spent queuing for one of the CONNECTIONS_LIMIT connections
            /// also counts. Example: at clock 100 the deadline is 145, and the crawl loop aborts
            /// the worker once the clock reads 146.
            /// </summary>
            private const uint TIMEOUT_GET = 45;    // seconds

            private static readonly char[] INVALID_FILENAME_CHARS = { '*', '"', '<', '>', '|', ':' };

            // thread-shared variables
            private static LogFunc Log = null;
            private static CheckUserAbortFunc CheckUserAbort = null;

            private static string startUrl;
            private static int crawlerDepthMax;
            private static string localRootWindows;

            private static string[] allowedExtensions;
            private static bool option_noPics;
            private static bool option_noFonts;
            private static bool option_noCSS;
            private static bool option_noScripts;
            private static string option_allowedExtensions;

            private static ConcurrentDictionary<int, Link> downloadTasks_Buffer;
            private static ConcurrentDictionary<int, string> processURLs_List;
            private static ConcurrentDictionary<int, LocalFileDetails> filesToConvert_List;
            private static ConcurrentDictionary<int, PathAndFilename> indexFileNames_List;
            private static Worker[] workers;

            private static int busyCounter = 0;         // parallelism of work
            private static int fileCounter = 0;         // counts files on disk
            private static long byteCounter = 0;        // counts bytes on disk
            private static int testCounter_1 = 0; 

            private static DateTime dateTimeStart;

            internal static string startHost;
            internal static string localRoot;
            internal static string localSurfstartWindows;

            //--------------------------------------------------------------------------
            // TIMEOUT TIMER
            private static uint timerClock;
            private static Timer timeoutTimer;

            //--------------------------------------------------------------------------
            // STRUCTS
            private struct LocalFileDetails
            {
                /// <summary>
                /// Describes one downloaded file whose links are rewritten after crawling; encoding
                /// is the one it was written with.
                /// </summary>
                internal Encoding encoding;
                internal List<Link> links;
                internal string diskPath;
            }
            internal struct Link
            {
                internal int beginLink;
                internal int endLink;
                internal string urlAbs;                 // this is always: authority + pathWOfilename + filename
                internal string urlReferer;
                internal string localPath;
                internal bool isExternal;
                internal int crawlerDepth;
                internal bool isProcessed;
            }
            internal struct PathAndFilename
            {
                internal string pathWOfilename;
                internal string fileName;
            }
            internal struct CrawlerParams
            {
                internal LogFunc Log;
                internal CheckUserAbortFunc CheckUserAbort;
                internal string startUrl;
                internal string localRootWindows;
                internal int depthMax;
                internal bool option_noPics;
                internal bool option_noFonts;
                internal bool option_noCSS;
                internal bool option_noScripts;
                internal string option_allowedExtensions;
            }

            //--------------------------------------------------------------------------
            // STRUCTS new
            private static LocalFileDetails newStruct_LocalFileDetails()
            {
                LocalFileDetails fileDetails = new LocalFileDetails
                {
                    diskPath = null,
                    encoding = null,
                    links = new List<Link>()
                };
                return fileDetails;
            }
            /// <summary>
            /// -1 and null mark unset fields. Callers test urlAbs == null to detect "no link".
            /// </summary>
            private static Link newStruct_Link()
            {
                Link link = new Link()
                {
                    beginLink = -1,
                    endLink = -1,
                    urlAbs = null,
                     urlReferer = null,
                    localPath = null,
                    isExternal = false,
                    crawlerDepth = -1,
                    isProcessed = false
                };
                return link;
            }
            internal static PathAndFilename newStruct_PathAndFilename()
            {
                PathAndFilename s = new PathAndFilename
                {
                    pathWOfilename = null,
                    fileName = null,
                };
                return s;
            }

            //--------------------------------------------------------------------------
            // INTERFACE TYPES
            internal delegate void LogFunc(string outputLine);
            internal delegate bool CheckUserAbortFunc();

            //--------------------------------------------------------------------------
            // Process 1 Match RESULT
            private static Link Process1LinkMatch(Match match, string urlReferer, int crawlerDepth)
            {
                Link link = newStruct_Link();

                // 1) get the link value for url being FIRST BackReference
                Group group = match.Groups[1];
                // With ExplicitCapture only the named group (?<1>...) captures, so Groups[1] is
                // the URL value and (href|src) is not a group. An unmatched group has length 0.
                string link_Value = group.Value;
                int link_Length = group.Length;
                if (link_Length < 1) return link;
                if (link_Length > 500) return link;     // links longer than 500 chars are rejected

                // 2.1) reject links which are not necessary for static web-cloning
                if (link_Value.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)) return link;

                // 2.2) build an absolute URI (even if the link is already an absolute URI)
                Uri uriAbs;
                try
                {
                    // Relative links are resolved against the referring URL, while absolute links
                    // keep their own base. Values the Uri parser rejects throw here, and the link
                    // is dropped.
                    uriAbs = new Uri(new Uri(urlReferer), link_Value);                     // this is an absolute uri
                }
                catch
                {
                    return link;                                        // reject relatively defect links
                }

                // 2.3) validate that we have an absolute URI (even if the link is already an absolute Uri)
                string urlAbs = uriAbs.OriginalString;
                if (!Uri.IsWellFormedUriString(urlAbs, UriKind.Absolute)) return link;              // here is the full path

                // 2.4) reject not http(s) schemes like: mailto, ws, ftp etc
                if (uriAbs.Scheme != Uri.UriSchemeHttps && uriAbs.Scheme != Uri.UriSchemeHttp) return link;

                // 3) if we get here we have a hopefully useful Link: Fill the Object
                link.urlAbs = urlAbs;
                link.urlReferer = urlReferer;
                link.localPath = uriAbs.LocalPath;
                link.beginLink = group.Index;
                // endLink is inclusive. For example, start 12 with length 5 gives 16.
                link.endLink = link.beginLink + link_Length - 1;             // no +1 because ex. start=12 len=1 --> end=12
                link.isExternal = uriAbs.Host != startHost;         // names are case insensitive
                link.crawlerDepth = crawlerDepth;
                PathAndFilename pf = Worker.ExtractPathAndFilename(uriAbs);
                if (pf.fileName != null)
                {
                    // REGEX OBJ: "\A(index|default|home|welcome)\.\w{3,4}?\z"
                    match = Worker.regexObj_Filename_INDEX.Match(pf.fileName);
                    // The pattern accepts only a 3- or 4-character extension: index.html,
                    // default.aspx and home.php match; index.js and index.shtml do not.
                    if (match.Success)
                    {
                        //---- last added index filename
                        Worker.PutInto_IndexFileNames_List(pf);
                    }
                }
                return link;
            }

            //--------------------------------------------------------------------------
            // CONVERT DOWNLOADED FILES
            private static void ConvertDownloadedFiles()
            {
                // files might still be opened, thus wait with busy locking retry until they are free for access

                KeyValuePair<int, LocalFileDetails>[] fileList = filesToConvert_List.ToArray();
                int count = fileList.Length;
                if (count < 1) return;          // if no conversion needs to be done return

                bool[] isFileOpen = new bool[count];
                for (int v = 0; v < count; v++) isFileOpen[v] = false;   // initially no file is converted

                int index = 0;
                // Passes repeat until every entry has been converted once; index counts
                // conversions, not positions in fileList. Only IOException from File.Open is
                // caught, so any other exception leaves the method.
                while (index < count)
                {
                    for (int k = 0; k < count; k++)
                    {
                        if (isFileOpen[k]) continue;

                        LocalFileDetails fileDetails = fileList[k].Value;
                        fileDetails.diskPath = fileDetails.diskPath.Replace('/', Path.DirectorySeparatorChar);
                        FileStream fs = null;
                        try
                        {
                            fs = File.Open(fileDetails.diskPath, FileMode.Open, FileAccess.Read, FileShare.None);
                        }
                        catch (IOException)
                        {
                            isFileOpen[k] = true;
                        }
                        // isFileOpen[k] ends up meaning "already converted". A successful open
                        // flips false to true and the file is converted below. An IOException sets
                        // it to true, the flip turns it back to false, and the file is skipped on
                        // this pass and retried on the next pass of the while loop.
                        if (!(isFileOpen[k] = !isFileOpen[k]))
                        {
                            if (fs != null) fs.Close();
                            continue;
                        }

                        // file is closed (not opened) and new, thus convert it
                        Convert1DownloadedFile(fs, fileDetails);
                        if (fs != null) fs.Close();
                        index++;
                    }
                }
            }

            //--------------------------------------------------------------------------
            // CONVERT 1 DOWNLOADED FILE
            private static bool Convert1DownloadedFile(FileStream fileStream, LocalFileDetails fileDetails)
            {
                /* Open FileStream and fill
                    - string bytestring
                    - Encoding encoding
                    - List<Link> links
                */

                Encoding encoding = fileDetails.encoding;
                List<Link> links = fileDetails.links;

                StreamReader sr = new StreamReader(fileStream, encoding);
                string bytestring = sr.ReadToEnd();        // content of the file as string
                // The exclusive handle from File.Open must be released before File.WriteAllText
                // below opens the same path for writing.
                if (fileStream != null) fileStream.Close();
                sr.Dispose();

                // MODIFY the filecontent Links according to their new offline paths, because
                // here now the final physical disk locations of all files is known!
                StringBuilder sb_PageContent = new StringBuilder(300 * 1024);   //300 KB sufficient for all HTML files
                int posBeginCopy = -1;

                int posBeginLink;
                // beginLink and endLink are offsets into the text as it was matched after
                // download. The file therefore has to decode to that same string here, which is
                // why it is read back with the encoding it was written with.
                foreach (var link in links)
                {
                    posBeginLink = link.beginLink;                 // older *.htm files have CRLF (and not 1 LF) after "href"
                    int posEndLink = link.endLink;

                    // Copies the text between the previous link and this one. Example: with
                    // posBeginCopy -1, a first link at beginLink 12, endLink 16 copies offsets 0
                    // to 11 (length 12), and the next copy starts at 17. Links must be in
                    // ascending, non-overlapping order, which is the order Regex.Matches yields
                    // them.
                    sb_PageContent.Append(bytestring.Substring(posBeginCopy + 1, posBeginLink - posBeginCopy - 1));   //the href itself is excluded

                    sb_PageContent.Append(Convert1LinkForOfflineSurfing(link));
                    posBeginCopy = posEndLink;                   // remember for next outer This-for-loop
                }
                int posLast = bytestring.Length - 1;
                // With no links, the whole text is copied. If the last link ends on the final
                // character (for example endLink 99 in a 100-character text), nothing is left to
                // append.
                if (posBeginCopy < posLast) sb_PageContent.Append(bytestring.Substring(posBeginCopy + 1));   // copy the rest  

                // 3) save the modified file contents to the file on disk
                File.WriteAllText(fileDetails.diskPath, sb_PageContent.ToString(), encoding);
                sb_PageContent.Clear();
                sb_PageContent = null;
                bytestring = null;

                return true;
            }

            //--------------------------------------------------------------------------
            // CONVERT 1 LINK FOR OFFLINE SURFING
            private static string Convert1LinkForOfflineSurfing(Link link)
            {
                Uri uriReferer = new Uri(link.urlReferer, UriKind.Absolute);

                // External links go to the 404 page at the referer's own root, which CreatePage404
                // wrote into the host folder.
                if (link.isExternal)        // externals point to the local page 404 for external links
                {
                    link.urlAbs = uriReferer.Scheme + Uri.SchemeDelimiter + uriReferer.Authority + "/" + "MyPage404ext.html";
                }
                Uri uriAbs = new Uri(link.urlAbs, UriKind.Absolute);

                // adapt protocol scheme of link.urlAbs to the protocol scheme of link.urlReferer, if necessary
                if (uriAbs.Scheme != uriReferer.Scheme)
                {
                    link.urlAbs = uriReferer.Scheme + link.urlAbs.Substring(link.urlAbs.IndexOf(Uri.SchemeDelimiter));
                    uriAbs = new Uri(link.urlAbs, UriKind.Absolute);
                }

                // now convert link.urlAbs into offline Uri
                PathAndFilename pf = Worker.ExtractPathAndFilename(uriAbs);
                string pathWOfilename = pf.pathWOfilename;
                // Without an extractable path, the link is left as its absolute URL.
                if (pathWOfilename == null) return link.urlAbs;

                // build the default laydown filename if none exists (like "index.html")
                string fileName = pf.fileName;
                // A directory link maps to the index name recorded for that directory, or else to
                // "index.html", the same name CreateDiskPath uses for directories where no index
                // file was found.
                if (fileName == null)
                {
                    // get the last index filename of the discovered index filenames for this link's directory
                    if ((fileName = Worker.GetFrom_IndexFileNames_List(pathWOfilename)) == null)
                    {
                        fileName = Worker.dummyIndexFile_1;
                    }
                }

                // start host links whose file hasn't been stored locally point to the local page 404 for internal links
                link.isProcessed = File.Exists(localRoot + uriAbs.Host + Uri.UnescapeDataString(pathWOfilename + Worker.AppendHTMLtailToFile(fileName)));
                // The check runs after all downloads have finished, so a page skipped for depth,
                // type, extension or errors points to MyPage404int.html.
                if (!link.isProcessed)
                {
                    uriAbs = new Uri(uriReferer.Scheme + Uri.SchemeDelimiter + uriReferer.Authority + "/" + "MyPage404int.html", UriKind.Absolute);
                    pathWOfilename = "/";
                    fileName = "MyPage404int.html";
                }

                // complement httpAuthority+dir+file to get the final offline Uri
                Uri uriOfflineAbs = new Uri(uriAbs.GetLeftPart(UriPartial.Authority) +
                                            pathWOfilename +
                                            Worker.AppendHTMLtailToFile(fileName) +
                                            uriAbs.Query +
                                            uriAbs.Fragment, UriKind.Absolute);
                return uriReferer.MakeRelativeUri(uriOfflineAbs).OriginalString;
            }

            //--------------------------------------------------------------------------
            // SANITIZE LOCAL FILENAMES ON THE FLY FOR WINDOWS FILE SYSTEM
            //*, ", <, >, |, :
            private static string SanitizeLocalPathForWindows (string path)
            {
                if (path.IndexOfAny(INVALID_FILENAME_CHARS) < 0) return path;
                return string.Concat(path.Split(INVALID_FILENAME_CHARS));
            }

            //--------------------------------------------------------------------------
            // DISPOSE
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            protected virtual void Dispose(bool disposing)
            {
                if (disposed) return;  // temporal fail safe mode, should never occur

                if (disposing)
                {
                    // These collections and the worker array are static, so disposing any instance
                    // empties the state CrawlerExecute uses. This must not run while a crawl is
                    // looping.
                    downloadTasks_Buffer.Clear();
                    downloadTasks_Buffer = null;

                    processURLs_List.Clear();
                    processURLs_List = null;

                    filesToConvert_List.Clear();
                    filesToConvert_List = null;

                    indexFileNames_List.Clear();
                    indexFileNames_List = null;

                    foreach (var worker in workers) worker.Dispose();
                    workers = null;

                    timeoutTimer.Dispose();
                }
                disposed = true;
                
            } // Dispose(bool disposing)

            //--------------------------------------------------------------------------
            // WORKER CLASS
            private class Worker : IDisposable
            {
                private bool disposed = false;          // needed to distinguish multiple calls

                //---------------------------------------------------------------------------
                // DATA
                internal Link link;
                internal HttpWebRequest httpRequest;
                private HttpWebResponse httpResponse;
                private string acceptStringfromHEADresponse;

                private DownloadResult downloadResult;

                private string diskPath;
                private byte[] bytesToWrite;

                /// <summary>
                /// The crawl loop sets busy and idle; Start1Worker_Async sets completingOK or
                /// completingNOK; aborting is set only by the loop on timeout or user abort.
                /// </summary>
                internal WorkerState state;
                internal uint timeoutDeadline;

                private static string acceptString;
                internal static string lastDiscoveredIndexFilename;

                //---------------------------------------------------------------------------
                // TYPES
                internal enum WorkerState
                {
                    busy = 0,
                    idle = 1,
                    completingOK = 2,
                    completingNOK = 3,
                    aborting = 4
                }

                internal enum ContentClass
                {
                    pageWlinks = 0,
                    textWlinks = 1,
                    text = 2,
                    binary = 3
                }

                internal struct DownloadResult
                {
                    internal string resultURL;
                    internal Uri responseUri;
                    internal string contentType;
                    internal ContentClass contentClass;
                    internal Encoding contentEncoding;
                    internal object contentData;
                    internal HttpStatusCode statusCode;
                }

                //--------------------------------------------------------------------------
                // CONSTRUCTOR
                internal Worker()
                {
                    Init(newStruct_Link());
                }

                //--------------------------------------------------------------------------
                // DISPOSE
                public void Dispose()
                {
                    Dispose(true);
                    GC.SuppressFinalize(this);
                }
                protected virtual void Dispose(bool disposing)
                {
                    if (disposed) return;  // temporal fail safe mode, should never occur

                    if (disposing)
                    {
                        downloadResult.contentData = null;
                        // Aborting an outstanding request makes its pending await throw.
                        if (httpRequest != null) httpRequest.Abort();
                        httpRequest = null;
                        if (httpResponse != null) httpResponse.Dispose();
                        httpResponse = null;
                        bytesToWrite = null;
                    }
                    disposed = true;

                }

                //---------------------------------------------------------------------------
                // INIT
                internal void Init(Link link)
                {
                    this.link = link;
                    httpRequest = null;
                    httpResponse = null;
                    acceptStringfromHEADresponse = null;
                    diskPath = null;
                    bytesToWrite = null;
                    // uint.MaxValue switches the timeout off, because timerClock can never exceed
                    // it in the crawl loop's check.
                    timeoutDeadline = uint.MaxValue;
                    state = WorkerState.idle;
                    downloadResult = newStruct_DownloadResult();
                }

                //---------------------------------------------------------------------------
                // INIT NEW
                private static DownloadResult newStruct_DownloadResult()
                {
                    DownloadResult dr = new DownloadResult
                    {
                        resultURL = null,
                        contentData = null,
                        contentType = null,
                        contentClass = ContentClass.text,
                        contentEncoding = Encoding.Default,
                        responseUri = null,
                        statusCode = HttpStatusCode.NotFound
                    };
                    return dr;
                }

                //--------------------------------------------------------------------------
                // EXTRACT CONTENT TYPE FROM HEADER
                private static string ExtractContentType(HttpWebResponse response)
                {
                    string contentType = response.ContentType;

                    // find erroneously added tail follwed by ';', 'charset' removal
                    if (!string.IsNullOrWhiteSpace(contentType))
                    {
                        // Example: "text/HTML; charset=UTF-8" becomes "text/html", and a missing
                        // type becomes "text/html".
                        int i = contentType.IndexOf(";");
                        if (i > 0) contentType = contentType.Substring(0, i);
                    }
                    // assume html/text content for unspecified pages
                    if (string.IsNullOrWhiteSpace(contentType))
                        contentType = "text/html";
                    else
                        contentType = contentType.ToLower();
                    return contentType;
                }

                //--------------------------------------------------------------------------
                // ASSOCIATE MY CONTENT CLASS TO CONTENT TYPE
                private static ContentClass GetMyContentClass(string contentType)
                {
                    // contentType arrives lower-case and without parameters. Unknown types are
                    // treated as binary: copied as bytes, with no link scanning.
                    if (contentType.StartsWith("text/"))
                    {
                        if (contentType == "text/html") return ContentClass.pageWlinks;
                        if (contentType == "text/htm") return ContentClass.pageWlinks;
                        if (contentType == "text/css") return ContentClass.textWlinks;
                        if (contentType == "text/xml") return ContentClass.pageWlinks;
                        if (contentType == "text/javascript") return ContentClass.textWlinks;
                        return ContentClass.text;
                    }
                    if (contentType.StartsWith("image/")) return ContentClass.binary;
                    if (contentType.StartsWith("application/"))
                    {
                        if (contentType == "application/xml") return ContentClass.pageWlinks;
                        if (contentType == "application/xhtml+xml") return ContentClass.pageWlinks;
                        if (contentType == "application/javascript") return ContentClass.textWlinks;
                        return ContentClass.binary;
                    }
                    return ContentClass.binary;
                }

                //--------------------------------------------------------------------------
                // SET ACCEPT CONTENT TYPE
                // GENERAL RULE: Any text gets accepted
                private static void SetAcceptContentTypes()
                {
                    // Sent only on HEAD requests; the GET asks for the exact type the HEAD
                    // returned.
                    acceptString = "text/*, application/*";
                    if (!option_noPics) acceptString += ", image/*";
                    if (!option_noFonts) acceptString += ", font/*";
                }

                //--------------------------------------------------------------------------
                // IS ALLOWED CONTENT TYPE
                private static bool IsAllowedContentType(string contentType)
                {
                    // no images (URLs are counted but downloads are ignored)
                    if (option_noPics && contentType.StartsWith("image/")) return false;

                    // no fonts (URLs are counted but downloads are ignored)
                    if (option_noFonts)
                    {
                        if (contentType.StartsWith("font/")) return false;
                        if (contentType == "application/font-woff") return false;
                        if (contentType == "application/font-woff2") return false;
                        if (contentType == "application/font-sfnt") return false;
                        if (contentType == "application/vnd.ms-fontobject") return false;
                        // With option_noFonts, application/octet-stream is refused too, so any
                        // file served under that type is skipped.
                        if (contentType == "application/octet-stream") return false;
                    }

                    // no java scripts (URLs are counted but downloads are ignored)
                    if (option_noScripts)
                    {
                        if (contentType.EndsWith("/javascript")) return false;
                        if (contentType.EndsWith("/json")) return false;
                    }

                    return true;        // default
                }

                //--------------------------------------------------------------------------
                // AMEND HTTP REQUEST (BOTH FOR 'HEAD' AND 'GET')
                private static HttpWebRequest AmendHttpRequest(string method, HttpWebRequest request)
                {
                    if (method != "HEAD" && method != "GET") return null;

                    if (method == "HEAD")
                    {
                        request.Method = "HEAD";
                        request.Accept = acceptString;
                    }
                    else
                    {
                        request.Method = "GET";
                    }

                    request.AllowAutoRedirect = true;               // default = true
                    // Responses are neither taken from nor stored in the local cache, so every
                    // HEAD and GET reaches the server.
                    request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                    request.KeepAlive = true;                      // true = Connection: keep-alive
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/62.0.3202.62 Safari/537.36";
                    return request;
                } // AmendHttpRequest

                //--------------------------------------------------------------------------
                // GET WEB RESPONSE HEADER BY NAME
                private static string GetHttpResponseHeader(HttpWebResponse response, HttpResponseHeader name)
                {
                    string result;
                    try
                    {
                        result = response.Headers[name].ToString();
                    }
                    catch
                    {
                        return null;
                    }
                    if (string.IsNullOrWhiteSpace(result)) result = null;
                    return result;
                } // GetHttpResponseHeader

                //--------------------------------------------------------------------------
                // CREATE DIRECTORY ON DISK
                private static bool CreateDirectoryDISK(string localFullpath)
                {
                    // before writing any file _create all necessary local directories_ (for this Worker!)
                    int indexWin = localFullpath.LastIndexOf(Path.DirectorySeparatorChar);      // windows path uses back slash
                    // localFullpath must already use backslash separators. "C:\Sites\h\a\p.html"
                    // gives "C:\Sites\h\a". CreateDirectory creates every missing level and
                    // succeeds if the folder already exists.
                    string local = localFullpath.Substring(0, indexWin);    // local = .... to the last back slash
                    try
                    {
                        Directory.CreateDirectory(local);
                    }
                    catch
                    {
                        return false;
                    }
                    return true;
                }

                //--------------------------------------------------------------------------
                // PUT INTO FILES TO CONVERT LIST
                internal static void PutInto_FilesToConvert_List(LocalFileDetails entry)
                {
                    // The key is the hash of the disk path, so each file has one entry; a second
                    // TryAdd for it returns false.
                    int i = entry.diskPath.GetHashCode();           // the list is needed for content conversion
                    try
                    {
                        filesToConvert_List.TryAdd(i, entry);
                    }
                    catch
                    {
                    }
                }

                //---------------------------------------------------------------------------
                // PUT INTO PROCESS URLS LIST AND DOWNLOAD TASKS BUFFER
                internal static void PutInto_ProcessURLs_List(Link link)
                {
                    string p = link.localPath;
                    int key = p.GetHashCode();
                    // The key is the hash code of the URL's local path. The same path reached over
                    // http and https, or with a different query or fragment, is therefore queued
                    // only once. A link like "#top" resolves to the referring page's own path and
                    // is never queued again.
                    if (!processURLs_List.TryAdd(key, p)) return;   // already in processURLsList, thus already in download tasks buffer
                    downloadTasks_Buffer.TryAdd(key, link); // we don't care if this succeeds, all 100% vs. e.g. 99.95% will be OK anyway
                }

                //---------------------------------------------------------------------------
                // GET AND REMOVE NEXT FROM (A)DOWNLOAD TASKS BUFFER
                internal static Link GetAndRemoveNextFrom_DownloadTasks_Buffer()
                {
                    // Tasks are taken in the dictionary's enumeration order, which is unspecified,
                    // so the crawl is neither breadth-first nor FIFO. If the key disappears before
                    // TryRemove, an empty link is returned and the caller just asks again later.
                    if (downloadTasks_Buffer.IsEmpty) return newStruct_Link();          // default/empty link (no tasks)
                    IEnumerator<KeyValuePair<int, Link>> enumer = downloadTasks_Buffer.GetEnumerator();
                    enumer.MoveNext();
                    int key = enumer.Current.Key;           // thread safe!!!
                    Link link;
                    if (downloadTasks_Buffer.TryRemove(key, out link))
                    {
                        enumer.Dispose();
                        return link;
                    }
                    enumer.Dispose();
                    return newStruct_Link();          // default/empty link
                }

                //---------------------------------------------------------------------------
                // PUT INTO INDEX FILE NAMES LIST
                internal static void PutInto_IndexFileNames_List(PathAndFilename entry)
                {
                    int key = entry.pathWOfilename.GetHashCode();           // the list is needed for content conversion
                    try
                    {
                        // TryAdd keeps the first filename recorded for a directory; later ones for
                        // the same path are dropped.
                        indexFileNames_List.TryAdd(key, entry);
                    }
                    catch
                    {
                    }
                }

                //---------------------------------------------------------------------------
                // GET FROM INDEX FILE NAMES LIST
                internal static string GetFrom_IndexFileNames_List(string path)
                {
                    PathAndFilename pf;
                    int key = path.GetHashCode();           // the list is needed for content conversion
                    if (!indexFileNames_List.TryGetValue(key, out pf))
                    {
                        return null;
                    }
                    return pf.fileName;
                }

                //---------------------------------------------------------------------------
                // REGEX - REGULAR EXPRESSIONS
                // REGEX OBJ:
                // "<[^<]*(href|src)\s*=\s*[\"']?(?<1>[^\"'>\s]+)[\"']?[^>]*>"
                // this searches ALL href and src links and captures their values
                private const string REGEX_Filename_INDEX = @"\A(index|default|home|welcome)\.\w{3,4}?\z";
                private const string REGEX_Filename_APPEND_HTML = @"\.(asp|aspx|php|php5|php4|php3)\z";
                private const string REGEX_Link_HTML = @"<[^<]*(href|src)\s*=\s*[""']?(?<1>[^""'>\s]+)[""']?[^>]*>";
                private const string REGEX_Link_CSS = @"\Wurl\(\s*[""']?(?<1>[^""'\)\s]+)[""']?\s*\)";
                private const string REGEX_Link_JS = @"\w\.link\(\s*[""']?(?<1>[^""'\)\s]+)[""']?\s*\)";

                private const RegexOptions REGEX_Options = RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled;

                private static Regex regexObj_Link_HTML;
                private static Regex regexObj_Link_CSS;
                private static Regex regexObj_Link_JS; 

                internal static Regex regexObj_Filename_INDEX;
                internal static Regex regexObj_Filename_APPEND_HTML;

                //---------------------------------------------------------------------------
                // DUMMY INDEX FILESNAMES IF NONE & INDEX FILENAMES ARRAY
                internal const string dummyIndexFile_1 = "index.html";
                internal const string dummyIndexFile_2 = "index.html";

                private static readonly string[] indexFilenames = {
                "index.html", "default.html", "default.aspx", "default.asp", "index.asp", "index.aspx",
                "index.php", "index.htm", "default.htm", "home.html", "welcome.html", "index.shtml",
                "home.shtml", "index.cgi", "home.cgi", "home.wml", "index.wml", "index.php4", "index.php5",
                "home.htm", "home.asp", "home.aspx", "index.asp", "page1.html", "index.pl", "index.php3", "index.phtml",
                "index.vml", "detail.aspx"
                // lowest prioritized index filename is "detail.aspx"
                };

                //---------------------------------------------------------------------------
                // STATIC CONSTRUCTOR
                static Worker()
                {
                    // Runs once per process, so acceptString reflects the options that are set
                    // when Worker is first touched.
                    SetAcceptContentTypes();

                    regexObj_Link_HTML = new Regex(REGEX_Link_HTML,
                        REGEX_Options,
                        TimeSpan.FromSeconds(REGEX_TIMEOUT));

                    regexObj_Link_CSS = new Regex(REGEX_Link_CSS,
                        REGEX_Options,
                        TimeSpan.FromSeconds(REGEX_TIMEOUT));

                    regexObj_Link_JS = new Regex(REGEX_Link_JS,
                        REGEX_Options,
                        TimeSpan.FromSeconds(REGEX_TIMEOUT));

                    regexObj_Filename_APPEND_HTML = new Regex(REGEX_Filename_APPEND_HTML,
                        REGEX_Options,
                        TimeSpan.FromSeconds(REGEX_TIMEOUT));

                    regexObj_Filename_INDEX = new Regex(REGEX_Filename_INDEX,
                        REGEX_Options,
                        TimeSpan.FromSeconds(REGEX_TIMEOUT));
                }


                //--------------------------------------------------------------------------
                // APPEND HTML TO KEYWORD, like: asp => asp.html
                internal static string AppendHTMLtailToFile (string fileName)
                {
                    if (fileName != null)
                    {
                        // Matching is case-insensitive and only at the end of the name: "page.php"
                        // becomes "page.php.html", while "a.html" stays as it is.
                        if (regexObj_Filename_APPEND_HTML.Match(fileName).Success)
                            fileName += ".html";
                    }
                    return fileName;
                }
 
                //--------------------------------------------------------------------------
                // EXTRACT PATH AND FILENAME
                internal static PathAndFilename ExtractPathAndFilename(Uri uriAbs)
                {
                    // uriAbs is always assumed to be a valid, absolute Uri
                    PathAndFilename pf = newStruct_PathAndFilename();

                    string relPath = uriAbs.AbsolutePath;    // absolute PATH but relative to host (i.e. no host in path)
                    // A last segment counts as a file only if it contains a dot. "/x/y/page.php"
                    // gives path "/x/y/" and file "page.php". "/x/v1.2/data" gives path "/x/v1.2/"
                    // and file null, and "/x/y/" gives "/x/y/" and null.
                    int posSlash = relPath.LastIndexOf('/');
                    // Not reached for http(s) URIs, whose AbsolutePath always starts with '/'.
                    if (posSlash < 0)  // '/' NOT existing
                        return pf;     // pathWOfilename = null, fileName = null

                    // if link ends NOT with "/", filename MAYBE existent
                    if ((!relPath.EndsWith("/")) && (relPath.LastIndexOf('.') > posSlash))
                    {
                        pf.fileName = relPath.Substring(posSlash + 1);  // file name (only filename + extension, no path)
                    }
                    pf.pathWOfilename = relPath.Substring(0, posSlash + 1);    // get relative path (without filename+extension)
                    return pf;
                }
                //--------------------------------------------------------------------------
                // CREATE URL FOR SURF START
                private static string CreateURLforSurfStart(string urlAbs)
                {
                    Uri uriAbs = new Uri(urlAbs, UriKind.Absolute);
                    PathAndFilename pf = ExtractPathAndFilename(uriAbs);
                    string surfstartUrl = Uri.UriSchemeFile + Uri.SchemeDelimiter + localRoot + uriAbs.Host + pf.pathWOfilename +
                                             AppendHTMLtailToFile(pf.fileName) + uriAbs.Query + uriAbs.Fragment;
                    return surfstartUrl;
                }

                //--------------------------------------------------------------------------
                // CREATE DISK PATH
                private static string CreateDiskPath (string urlAbs)
                {
                    Uri uriAbs = new Uri(urlAbs, UriKind.Absolute);
                    PathAndFilename pf = ExtractPathAndFilename(uriAbs);

                    // 1) create a file name in case there is none in the link
                    string fileName = pf.fileName;
                    if (fileName == null)
                    {
                        fileName = dummyIndexFile_1;   // default index file
                    }

                    // 2) check whether the file name has an allowed extension
                    bool extensionAllowed = false;
                    // An empty allowedExtensions means no filter. Otherwise the name is tested
                    // before ".html" is appended, and the test is case-sensitive. With only
                    // ".html" allowed, "page.php" is rejected, while a directory URL still passes
                    // as "index.html".
                    if (allowedExtensions.Length != 0)
                    {
                        foreach (string e in allowedExtensions) if (fileName.EndsWith(e))
                            {
                                extensionAllowed = true;
                                break;
                            }
                        // if no allowed extension was found, return a null path
                        if (!extensionAllowed) return null;        // => nothing was done
                    }

                    // 3) since we get here, the filepath string with allowed extension is filled
                    // with a useful value; thus save the whole path to the file's diskPath
                    string diskPath = localRoot + uriAbs.Host + Uri.UnescapeDataString(pf.pathWOfilename + AppendHTMLtailToFile(fileName));
                    return diskPath;

                }

                //--------------------------------------------------------------------------
                // WORKER ENTRY:  RUN DOWNLOAD ON 1 WORKER
                internal async void Start1Worker_Async()
                {
                    // Runs as async void and is not awaited. Each return sets state to
                    // completingOK or completingNOK, which is how the crawl loop learns the
                    // outcome.
                    string urlAbs = link.urlAbs;
                    Uri uriAbs = new Uri(urlAbs);

                    // OUTSIDE DOMAIN: skip downloading
                    if (uriAbs.Host != startHost)                   // .Host property is always lower case canonical assembled
                    {
                        testCounter_1++;
                        state = WorkerState.completingNOK;
                        return;
                    }

                    // INSIDE DOMAIN: continue
                    string pathApp = uriAbs.GetLeftPart(UriPartial.Path);   // here we have only: authority + absolute path
                    string queryApp = uriAbs.Query + uriAbs.Fragment;
                    PathAndFilename pf = ExtractPathAndFilename(uriAbs);
                    bool isFilenameExistent = pf.fileName != null;
                    if (!isFilenameExistent && !pathApp.EndsWith("/")) pathApp += "/";

                    // does the URL have an existing index filename?
                    // if not, use a series of known index filenames which are likely to exist
                    // e.g. start with .html files (index.html) but finally also help find .aspx files (detail.aspx)
                    int refilename_index = -1;      // -1 = first run, do NOT advance filename before use
                    string refilename;
                    string urlProbe;
                    while (!isFilenameExistent && refilename_index < indexFilenames.Length)
                    {
                        if (refilename_index == -1)    // first run, start with last discovered index filename
                        {
                            refilename_index = 0;
                            if (lastDiscoveredIndexFilename != null) refilename = lastDiscoveredIndexFilename;
                            else refilename = indexFilenames[refilename_index++];
                        }
                        else refilename = indexFilenames[refilename_index++];       // obtain name, advance name array index

                        // build URL and prepare WebRequest for testing if index filename works for the URL
                        urlProbe = pathApp + refilename + queryApp;
                        httpRequest = WebRequest.CreateHttp(urlProbe);   // system (default) proxy is supposed
                        if (httpRequest == null)
                        {
                            state = WorkerState.completingNOK;
                            return;
                        }
                        httpRequest = AmendHttpRequest("HEAD", httpRequest);
                        timeoutDeadline = timerClock + TIMEOUT_HEAD;

                        try
                        {
                            httpResponse = (HttpWebResponse)await httpRequest.GetResponseAsync();
                            timeoutDeadline = uint.MaxValue;
                        }
                        catch (WebException ex)
                        {
                            // catched on StatusCode exceptions between 400 and 505
                            httpResponse = (HttpWebResponse)ex.Response;
                        }

                        // With no response at all, for example a network failure or an abort by
                        // the crawl loop, probing ends.
                        if (httpResponse == null) break;    // do the download for this URL

                        // OK or 301 means the probe name exists for this directory. Its URL
                        // replaces urlAbs and becomes the referer against which the page's
                        // relative links are resolved.
                        if (httpResponse.StatusCode == HttpStatusCode.OK ||
                            httpResponse.StatusCode == HttpStatusCode.MovedPermanently)
                        {
                            isFilenameExistent = true;
                            urlAbs = urlProbe;                              // grab variable for download

                            // remember the index name if it exists
                            lastDiscoveredIndexFilename = refilename;
                            PutInto_IndexFileNames_List(ExtractPathAndFilename(new Uri(urlProbe)));

                            break;                                          // target URL found
                        }

                        // repeat searching for existing URL so long index filenames exist
                        if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                        {
                            // Only a 404 moves on to the next name. Any other status stops
                            // probing, and the directory URL itself is downloaded.
                            if (httpResponse != null) httpResponse.Close(); // Close() means close TCP/HTTPS for new requests
                            continue;
                        }

                        break;                                              // target URL not found, do the download     
                    }
                    if (httpResponse != null) httpResponse.Close();       // Close() means close TCP/HTTPS for new requests

                    // if no index file was found but a directory looks like a file:
                    // the filename last part is folder only, thus correct the preconceived filename before doing the download
                    if (!isFilenameExistent && !urlAbs.EndsWith("/")) urlAbs += "/";

                    // create a surf start Url for nice local surfing
                    // Only compute localSurfStart for startUrl
                    if (localSurfstartWindows == null)
                    {
                        localSurfstartWindows = CreateURLforSurfStart(urlAbs);
                    }

                    // re-initialize download result
                    downloadResult = newStruct_DownloadResult();

                    // BUILD URL, build and prepare WebRequest for 1st stage clone program: Validate HTTP request
                    httpRequest = WebRequest.CreateHttp(urlAbs);   // system (default) proxy is supposed
                    if (httpRequest == null)
                    {
                        state = WorkerState.completingNOK;
                        return;
                    }
                    // The HEAD checks status, content type, redirect host, page depth and the CSS
                    // option before any body is downloaded.
                    httpRequest = AmendHttpRequest("HEAD", httpRequest);
                    timeoutDeadline = timerClock + TIMEOUT_HEAD;

                    try
                    {
                        try
                        {
                            httpResponse = (HttpWebResponse)await httpRequest.GetResponseAsync();
                            // deactivate the timeout
                            timeoutDeadline = uint.MaxValue;
                            downloadResult.statusCode = httpResponse.StatusCode;
                        }
                        catch (WebException ex)
                        {
                            // catched on StatusCode exceptions between 400 and 505
                            httpResponse = (HttpWebResponse)ex.Response;       // returns null if no address resource exists
                            if (httpResponse == null)
                            {
                                downloadResult.statusCode = HttpStatusCode.BadRequest;
                            }
                            else
                            {
                                downloadResult.statusCode = httpResponse.StatusCode;
                            }
                        }
                    }
                    finally
                    {
                        if (httpResponse != null) httpResponse.Close();
                    }

                    // just in case one misses a 'WebException' in the above and below sections
                    if ((int)downloadResult.statusCode >= 400)      // any client or server error
                    {
                        if (httpResponse != null) httpResponse.Close();
                        state = WorkerState.completingNOK;
                        return;
                    }

                    // ExtractContentType gives HttpWebResponse to determine other local vars
                    downloadResult.contentType = ExtractContentType(httpResponse);

                    // This is reached only with a non-null httpResponse, because a missing
                    // response was recorded as 400 above.
                    if (!IsAllowedContentType(downloadResult.contentType))
                    {
                        if (httpResponse != null) httpResponse.Close();
                        state = WorkerState.completingNOK;
                        return;
                    }

                    downloadResult.contentClass = GetMyContentClass(downloadResult.contentType);
                    // ResponseUri is the address after automatic redirects, so a redirect to
                    // another host drops the file below.
                    downloadResult.responseUri = httpResponse.ResponseUri;

                    // skip the file if the response comes from an OUTSIDE host
                    if (downloadResult.responseUri.Host != startHost)
                    {
                        if (httpResponse != null) httpResponse.Close();
                        state = WorkerState.completingNOK;
                        return;
                    }

                    if (downloadResult.contentClass == ContentClass.pageWlinks)     // only pages are limited by the crawler depth
                    {
                        // Only pages count against the depth limit; CSS, scripts and images are
                        // fetched at any depth. Example with crawlerDepthMax 2: the start page is
                        // depth 1, pages it links are depth 2 and downloaded, and pages those link
                        // are depth 3 and skipped. Images on a depth-2 page, also depth 3, are
                        // still downloaded. The URL is already in processURLs_List, so a page
                        // skipped here is not retried when reached later through a shallower page.
                        if (link.crawlerDepth > crawlerDepthMax)
                        {
                            if (httpResponse != null) httpResponse.Close();     // crawlerDepth exceeded
                            state = WorkerState.completingNOK;
                            return;
                        }
                    }

                    // additional file type exclusions: prevent files from being downloaded
                    if (option_noCSS && downloadResult.contentType == "text/css")
                    {
                        if (httpResponse != null) httpResponse.Close();
                        state = WorkerState.completingNOK;
                        return;
                    }

                    // the content type of the HEAD response will be the filter for the next stage GET
                    acceptStringfromHEADresponse = downloadResult.contentType;

                    // RESET DOWNLOAD RESULT STUCTURE
                    downloadResult = newStruct_DownloadResult();

                    // BUILD URL, build and prepare WebRequest for 2nd stage clone program: download by GET
                    httpRequest = WebRequest.CreateHttp(urlAbs);   // system (default) proxy is supposed
                    if (httpRequest == null)
                    {
                        state = WorkerState.completingNOK;
                        return;
                    }
                    httpRequest = AmendHttpRequest("GET", httpRequest);
                    // The GET accepts exactly the type the HEAD reported, for example "text/css".
                    httpRequest.Accept = acceptStringfromHEADresponse;
                    // Unlike the HEAD requests, the GET connection is not kept alive.
                    // SetTcpKeepAlive acts on the service point, which all requests to this host
                    // share.
                    httpRequest.KeepAlive = false;
                    httpRequest.ServicePoint.SetTcpKeepAlive(false, 1, 1);  // values are in milliseconds
                    timeoutDeadline = timerClock + TIMEOUT_GET;

                    try
                    {
                        httpResponse = (HttpWebResponse)await httpRequest.GetResponseAsync();
                        // deactivate the timeout
                        timeoutDeadline = uint.MaxValue;
                        downloadResult.statusCode = httpResponse.StatusCode;
                    }
                    catch (WebException ex)
                    {
                        // catched on StatusCode exceptions between: BadRequest == 400 and: HttpVersionNotSupported == 505
                        httpResponse = (HttpWebResponse)ex.Response;       // returns null if no address resource exists
                        if (httpResponse == null)
                        {
                            downloadResult.statusCode = HttpStatusCode.BadRequest;
                        }
                        else
                        {
                            downloadResult.statusCode = httpResponse.StatusCode;
                        }
                    } // catch (WebException ex)

                    // just in case one misses a 'WebException' in the above and below sections
                    if ((int)downloadResult.statusCode >= 400)      // any client or server error
                    {
                        if (httpResponse != null) httpResponse.Close();
                        state = WorkerState.completingNOK;
                        return;
                    }

                    // ExtractContentType gives HttpWebResponse to determine other local MEMBER vars
                    downloadResult.contentType = ExtractContentType(httpResponse);
                    downloadResult.contentClass = GetMyContentClass(downloadResult.contentType);
                    downloadResult.responseUri = httpResponse.ResponseUri;

                    // content encoding
                    Encoding contentEncoding;
                    string characterSet = httpResponse.CharacterSet;
                    // A missing charset falls back to Encoding.Default, as does a charset name the
                    // runtime does not know. The same encoding is used to write the file and later
                    // to read and rewrite it.
                    if (string.IsNullOrWhiteSpace(characterSet)) contentEncoding = Encoding.Default;
                    else
                    {
                        try
                        {
                            contentEncoding = Encoding.GetEncoding(characterSet);
                        }
                        catch (ArgumentException)   // charset name unknown to the runtime
                        {
                            contentEncoding = Encoding.Default;
                        }
                    }
                    downloadResult.contentEncoding = contentEncoding;

                    // READ _BODY_ CONTENT from HTTP response (for 'GET' request)
                    if (downloadResult.contentClass == ContentClass.binary)    // 'image/*', 'font/*', 'audio/*', 'video/*'
                    {
                        try     // binaries are copied via a 'Stream'
                        {
                            Stream responseStream = httpResponse.GetResponseStream();
                            MemoryStream ms = new MemoryStream();
                            await responseStream.CopyToAsync(ms, BINARYBUFFERSIZE);
                            downloadResult.contentData = ms.ToArray();
                            // An empty body counts as no content, so zero-length files are never
                            // written.
                            if (((byte[])downloadResult.contentData).Length < 1) downloadResult.contentData = null;
                            ms = null;
                        }
                        catch   // may return object null 'httpResponse.GetResponseStream()'
                        {
                            downloadResult.contentData = null;
                        }
                    }
                    else    // downloadResult.contentClass == 'ContentClass.text', 'ContentClass.textWlinks' or 'ContentClass.pageWlinks'
                    {
                        try
                        {
                            // detectEncodingFromByteOrderMarks is on, so a byte order mark in the
                            // body takes precedence over the header charset when decoding.
                            downloadResult.contentData = await new StreamReader(httpResponse.GetResponseStream(), downloadResult.contentEncoding, true).ReadToEndAsync();
                            if (((string)downloadResult.contentData).Length < 1) downloadResult.contentData = null;
                        }
                        catch   // may return object null 'httpResponse.GetResponseStream()'
                        {
                            downloadResult.contentData = null;
                        }
                    }
                    if (httpResponse != null)
                    {
                        httpResponse.Close();
                        httpResponse.Dispose();     // RELEASE MEMEMORY FOR DOWNLOADED PAGE
                    }
                    httpRequest = null;

                    // verify whether any downloaded content is present
                    if (downloadResult.contentData == null)
                    {
                        state = WorkerState.completingNOK;
                        return;
                    }

                    //----------------------------------------------------------------------------------
                    // first search for new links (REGEX) in case we have content with links, ex. HTML, CSS, JS
                    // any link found on the start host is added into the tasks buffer
                    bool isAnyLinkAsked = false;

                    // determine saving path for the file
                    diskPath = CreateDiskPath(urlAbs);
                    if (diskPath == null)
                    {
                        state = WorkerState.completingNOK;
                        return;
                    }

                    LocalFileDetails filesToConvert_Entry = newStruct_LocalFileDetails();
                    if (downloadResult.contentClass == ContentClass.pageWlinks || downloadResult.contentClass == ContentClass.textWlinks)
                    {
                        MatchCollection matches;
                        if (downloadResult.contentType == "text/html")
                        {
                            matches = regexObj_Link_HTML.Matches((string)downloadResult.contentData);
                        }
                        else if (downloadResult.contentType == "text/css")
                        {
                            matches = regexObj_Link_CSS.Matches((string)downloadResult.contentData);
                        }
                        else if (downloadResult.contentType.EndsWith("/javascript"))
                        {
                            matches = regexObj_Link_JS.Matches((string)downloadResult.contentData);
                        }
                        else
                        {
                            // An empty pattern on an empty string yields one empty match. Its
                            // group 1 has length 0, so Process1LinkMatch rejects it, but count is
                            // 1 and the file is still queued for conversion with no links. Page
                            // types other than text/html, such as XML and XHTML, end up here.
                            matches = new Regex("").Matches("");    // default, no matches
                        }

                        // fill the LocalFileDetails struct here but put into list only if the downloaded file is written
                        filesToConvert_Entry = newStruct_LocalFileDetails();  // re-init local struct
                        filesToConvert_Entry.encoding = downloadResult.contentEncoding;
                        filesToConvert_Entry.diskPath = diskPath;

                        // iterate raw match collection
                        int count = matches.Count;
                        // Children are one level deeper than the page or stylesheet that links
                        // them.
                        int crawlerDepth = link.crawlerDepth + 1;      // increase crawlerDepth per Level of links
                        Link foundLink;
                        foreach (Match match in matches)
                        {
                            foundLink = Process1LinkMatch(match, urlReferer: urlAbs, crawlerDepth: crawlerDepth);
                            if (foundLink.urlAbs != null) 
                            {
                                // External links are not queued, but they are kept for rewriting,
                                // where they point to MyPage404ext.html.
                                if (!foundLink.isExternal) PutInto_ProcessURLs_List(foundLink);
                                filesToConvert_Entry.links.Add(foundLink);
                            }
                        }
                        // This counts raw matches, so a file is queued for conversion even when
                        // every match was rejected; it is then rewritten with no links replaced.
                        isAnyLinkAsked = count > 0;
                        matches = null;
                        bytesToWrite = downloadResult.contentEncoding.GetBytes((string)downloadResult.contentData);
                    }
                    else if (downloadResult.contentClass == ContentClass.text)      // text without links
                    {
                    isAnyLinkAsked = false;
                    bytesToWrite = downloadResult.contentEncoding.GetBytes((string)downloadResult.contentData);
                    }
                    else    // ContentClass.binary    images, archives, PDFs, ...
                    {
                        isAnyLinkAsked = false;
                        bytesToWrite = (byte[])downloadResult.contentData;      // allData is a binary if not string
                    }

                    // _NOW_ WE CAN CREATE THE FILE, because file path and file content are known!

                    // 2.1) convert 'diskPath' to a windows path
                    diskPath = diskPath.Replace('/', Path.DirectorySeparatorChar);

                    // if user aborts, terminate immediately
                    if (CheckUserAbort()) { state = WorkerState.completingNOK; return; }

                    // 2.3) file create new and write
                    FileStream stream = null;
                    bool dirNotFoundExceptionCaught = false;
                    bool caughtException = false;

                    /* awaits are not allowed inside 'catch',
                    thus structure the use of awaits in the try .. catch section differently! */
                    try
                    {
                        // CreateNew throws IOException if the file exists. A second download that
                        // maps to the same disk path therefore ends as completingNOK, and the
                        // first copy stays.
                        stream = new FileStream(diskPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, BINARYBUFFERSIZE, true);
                        await stream.WriteAsync(bytesToWrite, 0, bytesToWrite.Length);
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // Directories are created only after the first write hits a missing
                        // folder, and the write is then tried once more.
                        dirNotFoundExceptionCaught = true;                              // rescue filestream creation action after catched exception
                        if (stream != null) stream.Dispose();
                    }
                    catch (Exception)
                    {
                        caughtException = true;
                    }
                    if (caughtException || CheckUserAbort()) 
                    { 
                        if (stream != null) stream.Dispose();
                        state = WorkerState.completingNOK; 
                        return; 
                    }

                    // dirNotFoundEx is special since must be processed after action 'new FileStream(...)' in any case!!!
                    if (dirNotFoundExceptionCaught)     // catched after file CreateNew, so rescue the not-yet-saved data by CreateNew() again
                    {
                        // rescue filestream creation action after catched exception, so create the new directory now
                        if (!CreateDirectoryDISK(diskPath))
                        {
                            if (stream != null) stream.Dispose();
                            state = WorkerState.completingNOK; 
                            return;
                        }

                        // and now recreate the stream
                        if (stream != null) stream.Dispose();
                        stream = null;
                        if (CheckUserAbort()) { state = WorkerState.completingNOK; return; }
                        
                        try
                        {
                            stream = new FileStream(diskPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, BINARYBUFFERSIZE, true);
                            await stream.WriteAsync(bytesToWrite, 0, bytesToWrite.Length);
                        }
                        catch (Exception)
                        {
                            caughtException = true;
                        }
                        if (caughtException) 
                        {
                            if (stream != null) stream.Dispose();
                            state = WorkerState.completingNOK; 
                            return; 
                        }

                    }   // end of condition for dirNotFoundEx

                    try
                    {
                        await stream.FlushAsync();
                    }
                    catch (Exception)
                    {
                        caughtException = true;
                    }
                    finally
                    {
                        if (stream != null) stream.Dispose();
                    }
                    if (!caughtException && !CheckUserAbort())
                    {
                        // The counters move only after the flush succeeded and no abort was seen.
                        Interlocked.Add(ref byteCounter, bytesToWrite.Length);
                        Interlocked.Increment(ref fileCounter);
                    }
                    else { state = WorkerState.completingNOK; return; }

                    // add downloaded files to convert later (this is also save because here is no async-await between)
                    if (isAnyLinkAsked) PutInto_FilesToConvert_List(filesToConvert_Entry);

                    // 3) log download to console
                    ConsoleLog_1File(diskPath);                    

                    // worker completion
                    // user might have aborted meanwhile: check and interrupt if so
                    if (CheckUserAbort()) state = WorkerState.completingNOK;
                    else state = WorkerState.completingOK;

                    return;
                } // Start1Worker_Async()
            } // private class Worker

            //--------------------------------------------------------------------------
            // CONSOLE LOG - START / 1 FILE / DONE
            //STARTING ...
            private static void ConsoleLog_Starting()
            {
                if (Log == null) return;
                Log("Starting ...\r\n");
            }
            //  00000    /path/file
            private static void ConsoleLog_1File(string path)
            {
                if (Log == null) return;
                // diskPath starts with localRoot + startHost, in backslash form of equal length,
                // so what remains is the site path; for example, "\a\index.html" becomes
                // "/a/index.html".
                path = path.Substring(localRoot.Length + startHost.Length).Replace('\\', '/');
                // CompareExchange with equal values is an atomic read of a counter that workers
                // increment.
                string outputLine = Interlocked.CompareExchange(ref fileCounter, 0, 0).ToString("D5");
                if (isTest)
                {
                    outputLine = outputLine + "  " + busyCounter.ToString("D4") + "  " + downloadTasks_Buffer.Count.ToString("D5");
                }
                Log(outputLine + "\t" + path + "\r\n");
            }
            //Done!
            private static void ConsoleLog_Done()
            {
                if (Log == null) return;
                if (CheckUserAbort()) Log("\r\nAborted by user!");
                else Log("\r\nDone!");

                int fc = Interlocked.CompareExchange(ref fileCounter, 0, 0);
                long bc = Interlocked.CompareExchange(ref byteCounter, 0, 0);
                int seconds = (int)(DateTime.Now - dateTimeStart).TotalSeconds;

                string format = "###,###,###,###,##0";
                string outputLine1 = fc.ToString(format) + " files,  ";
                // Example: 1,572,864 bytes is 1.5 MiB, shown as "1.50 Megabyte".
                string outputLine2 = (System.Math.Round(1000.00 * (bc / 1048576.0)) / 1000).ToString("###,###,##0.00") + " Megabyte,  ";
                string outputLine3 = seconds.ToString(format) + " seconds";
                Log("\r\n\r\n" + outputLine1 + outputLine2 + outputLine3);
                if (isTest)
                {
                    Log("\r\nFilesToConvertList: " + filesToConvert_List.Count.ToString());
                    Log("\r\nIndexFileNamesList: " + indexFileNames_List.Count.ToString());
                    Log("\r\nProcessURLsList; " + processURLs_List.Count.ToString());
                }
            }

            //--------------------------------------------------------------------------
            // CRAWLER_EXECUTE
            internal void CrawlerExecute(CrawlerParams crawlerParams)
            {
                // duplicate referenced parameters for static use in workers
                Log = crawlerParams.Log;
                // CheckUserAbort and Log are called from worker code whenever a worker resumes,
                // not only from this loop.
                CheckUserAbort = crawlerParams.CheckUserAbort;
                startUrl = crawlerParams.startUrl;
                crawlerDepthMax = crawlerParams.depthMax;
                localRootWindows = crawlerParams.localRootWindows;
                option_noPics = crawlerParams.option_noPics;
                option_noFonts = crawlerParams.option_noFonts;
                option_noScripts = crawlerParams.option_noScripts;
                option_noCSS = crawlerParams.option_noCSS;
                // option_allowedExtensions is split on spaces below, so it must not be null. An
                // empty or all-space string turns the extension filter off.
                option_allowedExtensions = crawlerParams.option_allowedExtensions;

                // for the log window:  STARTING
                ConsoleLog_Starting();
                //
                // MASSIVE PARALLEL WEB SITES CLONING FROM HERE ON - SEQUENCE CONTROL:
                //
                // 1) Phase 1 - recursive surf-scan for URLs and download of the referred files:  "scanning"
                // 2) Phase 2 - finish the open downloads:  "completing"
                // 3) Phase 3 - modify URLs in loaded html/css/js files with addresses of local files:  "converting"

                // INIT QUEUE, HOST & PATH PROCESSING
                allowedExtensions = option_allowedExtensions.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // re-append the removed last escape path char since it is needed later especially if we are working with the root folder only
                if (!localRootWindows.EndsWith(Path.DirectorySeparatorChar.ToString())) localRootWindows += Path.DirectorySeparatorChar;
                // This forward-slash form is used for disk paths and existence checks; for
                // example, "C:\Sites\" becomes "C:/Sites/". It has the same length as
                // localRootWindows, which ConsoleLog_1File relies on when it strips the prefix.
                localRoot = localRootWindows.Replace('\\', '/');

                // Everything under the local root is deleted here before each crawl. This must
                // come before CreatePage404 writes into that folder.
                ObtainLocalRootFolder();

                // 'startHost' for detecting a root path in links
                startHost = new Uri(startUrl).Host;          // Host = 'www.aaa.bbb' is supposed to be an absolute Uri already
                // The first worker to get past probing sets this. Until then only the start link
                // is queued, so it is set from the start URL.
                localSurfstartWindows = null;

                // CREATE FILES - MyPage404int.html and MyPage404ext.html
                CreatePage404(true);    // file: MyPage404ext
                // Both pages go into localRootWindows + startHost, the folder that plays the role
                // of the host's root "/" when links are rewritten. startHost must therefore be set
                // before this call.
                CreatePage404(false);   // file: MyPage404int

                //=========================================================
                // BEFORE MASSIVE PARALLEL SURFING (need to be initialized HERE only):
                dateTimeStart = DateTime.Now;

                // This first access to Worker runs its static constructor, which reads
                // option_noPics and option_noFonts to build acceptString. Those options are
                // assigned above and must stay before this line.
                Worker.lastDiscoveredIndexFilename = null;

                // The capacities are only initial sizes; the dictionaries grow as needed.
                downloadTasks_Buffer = new ConcurrentDictionary<int, Link>(concurrencyLevel: 3, capacity: 2000);
                processURLs_List = new ConcurrentDictionary<int, string>(concurrencyLevel: 3, capacity: 5000);
                filesToConvert_List = new ConcurrentDictionary<int, LocalFileDetails>(concurrencyLevel: 3, capacity: 400);
                indexFileNames_List = new ConcurrentDictionary<int, PathAndFilename>(concurrencyLevel: 3, capacity: 600);
                busyCounter = 0;
                fileCounter = 0;
                byteCounter = 0;
                testCounter_1 = 0;

                workers = new Worker[WORKERS_COUNT];

                Link links_start = newStruct_Link();
                // The start link is keyed as "/" whatever its real path. A later link to the root
                // path is therefore treated as already seen.
                links_start.urlAbs = startUrl;                // just copy the string here, the Uri will be constructed later
                links_start.localPath = "/";
                // Depth counting starts at 1, so crawlerDepthMax 1 downloads the start page and no
                // other pages.
                links_start.crawlerDepth = 1;
                Worker.PutInto_ProcessURLs_List(links_start);
                //
                // PRESET ALL WORKERS:
                //
                for (int v = 0; v < WORKERS_COUNT; v++)
                {
                    // Workers are reused for many tasks; Init resets the per-task fields before
                    // each start.
                    workers[v] = new Worker();
                }                

                //
                // DO FIRST RUN WITH 1 IDLE WORKER:
                //
                workers[0].state = Worker.WorkerState.idle;
                //
                // START PARALLEL DOWNLOADING
                //
                while (true)                                     // multiple loop corrections inside loop
                {
                    // Spare this thread and give others a chance
                    System.Threading.Thread.Sleep(2);                   // 'Thread.Sleep()' not 'task.Delay()' !!!
                    System.Windows.Forms.Application.DoEvents();       // User may close GUI, thus keep the message loop alive
                    // One pass over all workers per iteration. The loop ends once the buffer is
                    // empty and no worker is busy. Workers queue the links they find before
                    // setting a completing state, so at that point no new task can appear. After a
                    // user abort, the loop waits only for busy workers.
                    foreach (var worker in workers)
                    {
                        switch (worker.state)
                        {
                            case Worker.WorkerState.busy:                                   // busy async'ing
                                // A deadline of uint.MaxValue never triggers here. Aborting the
                                // request makes the worker's pending await throw a WebException,
                                // and the worker then runs on to a completing state.
                                if ((timerClock > worker.timeoutDeadline) || CheckUserAbort())     // no response received in time, or user wants abortion
                                {
                                    worker.state = Worker.WorkerState.aborting;
                                    if (worker.httpRequest != null) worker.httpRequest.Abort();
                                }
                                break;

                            // Only the worker itself moves out of this state, when
                            // Start1Worker_Async sets completingOK or completingNOK.
                            case Worker.WorkerState.aborting:
                                break;

                            case Worker.WorkerState.completingOK:                            // after successfully downloading file
                            case Worker.WorkerState.completingNOK:                           // after failing downloading file

                                // busyCounter is changed only on this loop's thread. It is
                                // incremented when a worker starts and decremented when its
                                // completion is seen here.
                                busyCounter--;
                                worker.state = Worker.WorkerState.idle;
                                break;

                            case Worker.WorkerState.idle:                               // newly spawned or completed download

                                // get next task:  pop() Link from buffer
                                Link link = Worker.GetAndRemoveNextFrom_DownloadTasks_Buffer();

                                // An empty buffer yields a link with urlAbs null. The worker stays
                                // idle and is asked again on the next pass.
                                if (link.urlAbs == null) break;

                                // Test before async
                                if (CheckUserAbort()) break;

                                // STATE = ACTIVE
                                worker.Init(link);
                                worker.state = Worker.WorkerState.busy;

                                busyCounter++;

                                //--------------------------------
                                // START ASYNC WORKER, IT SETS ITS STATE AFTER SUCCESS/FAIL/TIMEOUT

                                worker.Start1Worker_Async();

                                break;
                        }  // switch (worker.state)

                    } // foreach             

                    // CHECK CONDITION FOR FULLY COMPLETED
                    // if downloads are open, they must be processed and finished first, unless the user aborts
                    if (!downloadTasks_Buffer.IsEmpty && (!CheckUserAbort())) continue;  // enter loop again if there are open downloads

                    // Check also for all workers being no longer busy
                    if (busyCounter <= 0) break;

                } // while (true) - check end of cloning       

                // LAST, VERY IMPORTANT CONVERSION STAGE:
                // Convert the downloaded references for offline surfing
                ConvertDownloadedFiles();

                //
                // DONE SO FAR FOR CLONING FILES ON DISK
                //
                ConsoleLog_Done();

            } // CrawlerExecute

            //--------------------------------------------------------------------------
            // TIMEOUT TIMER CALLBACK
            private static void TimeoutTimer_Callback(object state)
            {
                if (timeoutTimer == null) return;
                timerClock += 1;
            } // timeout timer callback

            //--------------------------------------------------------------------------
            // OBTAIN LOCAL ROOT FOLDER
            private static void ObtainLocalRootFolder()
            {
                // An existing folder itself is kept, but every file and subfolder in it is
                // deleted.
                if (!Directory.Exists(localRootWindows))
                {
                    Directory.CreateDirectory(localRootWindows);
                    return;
                }
                string[] filePathList = Directory.GetFiles(localRootWindows);
                foreach (string filePath in filePathList)
                {
                    File.Delete(filePath);
                }
                string[] dirPathList = Directory.GetDirectories(localRootWindows);
                foreach (string dirPath in dirPathList)
                {
                    Directory.Delete(dirPath, true);
                }
            }

            //---------------------------------------------------------------------------
            // CREATE PAGE404.html
            private static void CreatePage404(bool isExtern)
            {
	            //---------------------------------------------------------------------------
	            // CREATE PAGE404.html
	            string page404 = "";
	            page404 += "<html><head>";
	            page404 += "<meta http-equiv=\"content-type\" content=\"text/html\" charset=\"utf-8\"/><title>Omni-Crawler</title>";
	            page404 += "<style> p { text-align:center; text-decoration:blink; Color:red; font-size:130%; font-weight:bold; font-family:sans-serif } </style>";
	            page404 += "</head>";
	            page404 += "<body><p>&nbsp;</p><p>&nbsp;</p><p>&nbsp;</p><p>Sorry!</p><br><br>";
                if (isExtern)
                {
                    page404 += "<p>The page you requested belongs to a different website.<br>No offline viewing possible.</p>";
                }
                else
                {
                    page404 += "<p>The page you requested hasn't been stored locally.<br>Try to use a larger recursive level.</p>";
                }
	            page404 += "</body></html>";
                string filename = isExtern ? "MyPage404ext.html" : "MyPage404int.html";
                // This also creates the host folder, since ObtainLocalRootFolder has just emptied
                // the root.
                Directory.CreateDirectory(localRootWindows + startHost);
                File.WriteAllText(localRootWindows + startHost + Path.DirectorySeparatorChar + filename, page404);
            }
        } // internal class WebCrawler
    } // = OmniCrawler.Global
}

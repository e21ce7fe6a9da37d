/*
 * Each instance runs one HTTP GET on a background thread that its constructor starts at once. The
 * caller polls IsDone until it leaves Pending. It then fetches text through the Get method
 * matching the request type, or, for the two chart types, reads the MemoryStream it passed in,
 * which the worker fills. StartNewHttpThread clears the status flags and can be called again to
 * retry, counting attempts in noOfTries. AbortReq stops the current attempt.
 */
using System;
using System.Net;
using System.Threading;
using System.IO;

namespace ticker_app
{
    /// <summary>
    /// IsDone never returns Timedout; it reports only Pending, Done or Failed.
    /// </summary>
    public enum WebReqStatus { Pending, Done, Failed, Timedout }
    public enum WebReqType { Quotes, ShortQuotes, SmallChart, BigChart, ShortNews, LongNews, LookUp, AfterHoursQuote, MostActives, ComInfo }
    public class HttpRequestClass
    {
        /// <summary>
        /// Most bytes asked for per chart Read; the RequestState buffer is 4096 bytes, so each read
        /// fits.
        /// </summary>
        private const int CHUNK_SIZE = 512;
        /// <summary>
        /// Caller-owned stream that receives chart bytes; only the MemoryStream constructor sets
        /// it, and only for chart types.
        /// </summary>
        private MemoryStream chartStream;

        // variable specilaized for csv quotes
        private string csvString;

        // variable specilaized for short news
        private string shortNewsString;

        // variable specilaized for long news
        private string longNewsString;

        // variable specilaized for symbol lookup
        private string longSymbolString;

        // variable specilaized for after hours
        private string afterHoursString;

        // variable specilaized for most actives
        private string mostActiveString;

        // variable specilaized for company info
        private string comInfoString;

        /// <summary>
        /// A symbol for Quotes, ShortQuotes, SmallChart and ShortNews; for every other type it is
        /// the complete URL.
        /// </summary>
        private string sname;
        /// <summary>
        /// Read only for ShortNews, as the n parameter; it stays 0 when a constructor without it is
        /// used.
        /// </summary>
        private int numOfNews;
        private WebReqType reqType;

        private System.Threading.Thread t;

        private bool downloadDone;
        private bool downloadException;
        private bool downloadAborted;

        /****** Public Class methods ********/


        public int noOfTries = 0;
        public void AbortReq()
        {
            t.Abort();
        }

        /// <summary>
        /// Done wins over the failure flags. With no flag set the request counts as Pending, which
        /// also covers the case where no thread was started.
        /// </summary>
        public WebReqStatus IsDone() {
            if (downloadDone) {
                return WebReqStatus.Done;
            }
            if (downloadException || downloadAborted) {
                return WebReqStatus.Failed;
            } else {
                return WebReqStatus.Pending;
            }
        }

        /// <summary>
        /// Each Get method copies out whatever string the worker last stored. Before any success,
        /// or for a different request type, that is null or an earlier attempt's text.
        /// </summary>
        public void GetCsv(ref string cs) {
            cs = csvString;
        }
        public void GetShortNews(ref string ns)
        {
            ns = shortNewsString;
        }
        public void GetLongNews(ref string ns)
        {
            ns = longNewsString;
        }

        public void GetSymbolResults(ref string ns)
        {
            ns = longSymbolString;
        }
        public void GetAfterHoursResults(ref string ns)
        {
            ns = afterHoursString;
        }
        public void GetMostActives(ref string ns)
        {
            ns = mostActiveString;
        }
        public void GetComInfo(ref string ns)
        {
            ns = comInfoString;
        }

        // Constructor, kick-off internally
        public HttpRequestClass(WebReqType wrt, string sn) {
            reqType = wrt;
            sname = sn;
            StartNewHttpThread();
        }
        public HttpRequestClass(WebReqType wrt, string sn, int non)
        {
            reqType = wrt;
            sname = sn;
            numOfNews = non;
            StartNewHttpThread();
        }
        /// <summary>
        /// For any type other than SmallChart or BigChart, this constructor starts no thread, so
        /// IsDone stays Pending.
        /// </summary>
        public HttpRequestClass(WebReqType wrt, string sn, MemoryStream ms) {
            reqType = wrt;
            if ((reqType == WebReqType.SmallChart) || (reqType == WebReqType.BigChart)) {
                chartStream = ms;
                sname = sn;
                StartNewHttpThread();
            }
        }

        /// <summary>
        /// Each call counts one attempt and replaces t with a fresh thread. The result fields are
        /// not cleared, so a retry overwrites them only when its body is read.
        /// </summary>
        public void StartNewHttpThread(){
            noOfTries++;
            downloadDone = false;
            downloadException = false;
            downloadAborted = false;

            // specific kick-off for creating a worker thread and 
            // execute normal sync GetResponse call in a background thread
            t = new System.Threading.Thread(new System.Threading.ThreadStart(HttpRequestClass_Next));
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Builds the URL, blocks in GetResponse, then reads the body into the field or stream for
        /// the request type. The done flag is set only after everything is read; each handled
        /// failure sets a failure flag instead.
        /// </summary>
        private void HttpRequestClass_Next() {
            RequestState rs = new RequestState();
            try {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // Create a request for the URL. 
                HttpWebRequest request;
                // For example, ShortNews with sn "ABC" and five news items ends its URL in
                // s=ABC&n=5; the quote and small chart types append sn the same way.
                if (reqType == WebReqType.Quotes) {
                    request = (HttpWebRequest)WebRequest.Create(
                       "http://finance.yahoo.com/d/quotes.csv?s=" + sname + "&f=sl1d1t1c1ohgvjkernab&e=.csv");
                } else if (reqType == WebReqType.ShortQuotes) {
                    request = (HttpWebRequest)WebRequest.Create(
                       "http://finance.yahoo.com/d/quotes.csv?s=" + sname + "&f=sl1d1t1c1ohgv&e=.csv");
                } else if (reqType == WebReqType.SmallChart) {
                    request = (HttpWebRequest)WebRequest.Create(
                        "http://ichart.finance.yahoo.com/h?s=" + sname);
                } else if (reqType == WebReqType.BigChart) {
                    request = (HttpWebRequest)WebRequest.Create(sname);
                } else if (reqType == WebReqType.ShortNews) {
                    request = (HttpWebRequest)WebRequest.Create(
                        "http://finance.yahoo.com/dnh?s=" + sname + "&n="+numOfNews.ToString());
                } else {
                    request = (HttpWebRequest)WebRequest.Create(sname);
                }

                rs.request = request;
                // GetResponse blocks until the server answers, which is why this runs off the UI
                // thread. An HTTP error status arrives as a WebException with ProtocolError.
                rs.response = (HttpWebResponse)request.GetResponse();

                // Get the response stream. 
                Stream rssStream = rs.response.GetResponseStream();
                rs.streamResponse = rssStream;

                int recv;
                
                // web request for csv 
                if ((reqType == WebReqType.Quotes) || (reqType == WebReqType.ShortQuotes)) {
                    // Read the response
                    StreamReader sr = new StreamReader(rssStream);
                    // Read the entire response
                    csvString = sr.ReadToEnd();
                    sr.Close();
                } else 
                if (reqType == WebReqType.ShortNews){
                    StreamReader sr = new StreamReader(rssStream);
                    shortNewsString = sr.ReadToEnd();
                    sr.Close();
                } else
                if (reqType == WebReqType.LongNews){
                    StreamReader sr = new StreamReader(rssStream);
                    longNewsString = sr.ReadToEnd();
                    sr.Close();
                } else
                if (reqType == WebReqType.LookUp) {
                    StreamReader sr = new StreamReader(rssStream);
                    longSymbolString = sr.ReadToEnd();
                    sr.Close();
                } else
                if (reqType == WebReqType.AfterHoursQuote) {
                    StreamReader sr = new StreamReader(rssStream);
                    afterHoursString = sr.ReadToEnd();
                    sr.Close();
                } else
                if (reqType == WebReqType.MostActives) {
                    StreamReader sr = new StreamReader(rssStream);
                    mostActiveString = sr.ReadToEnd();
                    sr.Close();
                } else
                if (reqType == WebReqType.ComInfo) {
                    StreamReader sr = new StreamReader(rssStream);
                    comInfoString = sr.ReadToEnd();
                    sr.Close();
                } else
                // web request for images
                if ((reqType == WebReqType.SmallChart) || (reqType == WebReqType.BigChart)) {
                    // Each Read returns at most CHUNK_SIZE bytes, which are appended at the
                    // stream's current position; a return of 0 ends the body.
                    int totalSize = 0;
                    while ((recv = rssStream.Read(rs.BufferRead, 0, CHUNK_SIZE)) > 0) {
                        totalSize += recv;
                        chartStream.Write(rs.BufferRead, 0, recv);
                    }
                    // become of this was truncated, set length finally
                    chartStream.SetLength(totalSize);
                    rssStream.Close();
                }
                rs.response.Close();

                // Set last, so IsDone reports Done only once the string or stream is complete.
                downloadDone = true;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (WebException e) {
                // Every handled network or stream failure ends as Failed in IsDone, leaving any
                // retry to the caller.
                if (e.Status == WebExceptionStatus.ProtocolError) {
                    System.Diagnostics.Debug.WriteLine("HttpRequestClass_Next: error -- WebException occured, " +
                        "ProtocolError");
                } else {
                    System.Diagnostics.Debug.WriteLine("HttpRequestClass_Next: error -- WebException occured, " +
                        "Exception Message :" + e.Message);
                }
                downloadException = true;
            } catch (System.Net.Sockets.SocketException) {
                System.Diagnostics.Debug.WriteLine("HttpRequestClass_Next: error -- SocketException occured");
                downloadException = true;
            } catch (IOException) {
                // A connection that drops while the response is read.
                System.Diagnostics.Debug.WriteLine("HttpRequestClass_Next: error -- IOException occured");
                downloadException = true;
            } catch (ObjectDisposedException) {
                // A chart stream that StockChart closed for a newer download while this one ran.
                System.Diagnostics.Debug.WriteLine("HttpRequestClass_Next: error -- ObjectDisposedException occured");
                downloadException = true;
            }
            // Thread Abortion, no clean-up required
            catch (System.Threading.ThreadAbortException e) {
                System.Diagnostics.Debug.WriteLine("HttpRequestClass_Next: thread aborting, msg = " + e.Message);
                // The runtime rethrows the abort after this block, so the thread still ends; the
                // finally block runs on every path.
                downloadAborted = true;
            }
            finally {
                // A read that throws leaves the response open; closing it twice does no harm.
                if (rs.response != null) {
                    rs.response.Close();
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }
    }

    /// <summary>
    /// Holds one attempt's request, response and stream so that the finally block can close the
    /// response.
    /// </summary>
    public class RequestState
    {
        private const int BUFFER_SIZE = 4096;
        public byte[] BufferRead;
        public HttpWebRequest request;
        public HttpWebResponse response;
        public Stream streamResponse;

        public RequestState()
        {
            BufferRead = new byte[BUFFER_SIZE];
            request = null;
            streamResponse = null;
        }
    }
}

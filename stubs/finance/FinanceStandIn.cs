// Stand-in for the quote service that STQ downloads from, which cannot be reached from here, and
// for the store's purchase page (a billing service, not rebuilt: it only says the order is
// unpaid). It listens on 127.0.0.1 as an HTTP proxy, so STQ reaches it through http_proxy with
// no change to its URLs, and computes every page from its own small market in market.txt and the
// request. Prices move a little on every quote request. Usage: mono FinanceStandIn.exe [port]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ticker_app.stubs
{
	public class Instrument
	{
		public string Symbol, Name, Type, Market, Exchange, Industry, Summary;
		public double PrevClose, Price, Open, High, Low, Low52, High52, Eps, AfterHoursMove;
		public long Volume;
		public List<string[]> News = new List<string[]>();
	}

	public class FinanceServer
	{
		static readonly CultureInfo us = CultureInfo.InvariantCulture;
		readonly Dictionary<string, Instrument> market = new Dictionary<string, Instrument>(StringComparer.OrdinalIgnoreCase);
		readonly List<Instrument> instruments = new List<Instrument>();
		readonly List<string[]> marketNews = new List<string[]>();
		readonly Random random = new Random();
		TcpListener listener;
		/// <summary>Every address asked for, in order.</summary>
		public readonly List<string> Requests = new List<string>();

		public FinanceServer(string marketFile)
		{
			foreach (string line in File.ReadAllLines(marketFile)) {
				string[] f = line.Split('|');
				if (f[0] == "I") {
					Instrument i = new Instrument();
					i.Symbol = f[1]; i.Name = f[2]; i.Type = f[3]; i.Market = f[4]; i.Exchange = f[5]; i.Industry = f[6];
					i.PrevClose = double.Parse(f[7], us); i.Volume = long.Parse(f[8], us);
					i.Low52 = double.Parse(f[9], us); i.High52 = double.Parse(f[10], us);
					i.Eps = double.Parse(f[11], us); i.AfterHoursMove = double.Parse(f[12], us); i.Summary = f[13];
					// Open, high, low and price start within one percent of the previous close,
					// drawn anew on each start, where the real service gave the day's trading
					// figures.
					i.Price = i.Open = i.High = i.Low = Math.Round(i.PrevClose * (1 + (random.NextDouble() - 0.5) / 50), 2);
					market[i.Symbol] = i;
					instruments.Add(i);
				} else if (f[0] == "N") {
					if (f[1] == "*") {
						marketNews.Add(new string[] { f[2], f[3] });
					} else {
						market[f[1]].News.Add(new string[] { f[2], f[3] });
					}
				}
			}
		}

		/// <summary>Starts listening; port 0 takes a free one. Returns the port.</summary>
		public int Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Thread t = new Thread(Accept);
			t.IsBackground = true;
			t.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		void Accept()
		{
			while (true) {
				TcpClient client = listener.AcceptTcpClient();
				Thread t = new Thread(Serve);
				t.IsBackground = true;
				t.Start(client);
			}
		}

		void Serve(object o)
		{
			using (TcpClient client = (TcpClient)o) {
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				string requestLine = reader.ReadLine();
				string header;
				while (!string.IsNullOrEmpty(header = reader.ReadLine())) {
				}
				if (requestLine == null) {
					return;
				}
				string target = requestLine.Split(' ')[1];
				lock (Requests) {
					Requests.Add(target);
				}
				int status = 200;
				string contentType = "text/html";
				byte[] body;
				try {
					body = Page(new Uri(target), ref contentType);
				} catch (Exception e) {
					body = null;
					Console.Error.WriteLine("finance stand-in: " + target + ": " + e.Message);
				}
				if (body == null) {
					status = 404;
					body = Encoding.ASCII.GetBytes("<html><body>Not Found</body></html>");
					contentType = "text/html";
				}
				string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: " + contentType +
					"\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
				byte[] headBytes = Encoding.ASCII.GetBytes(head);
				stream.Write(headBytes, 0, headBytes.Length);
				stream.Write(body, 0, body.Length);
				stream.Flush();
				Console.WriteLine(status + " " + target);
			}
		}

		static Dictionary<string, string> Query(Uri url)
		{
			Dictionary<string, string> q = new Dictionary<string, string>();
			foreach (string pair in url.Query.TrimStart('?').Split('&')) {
				int eq = pair.IndexOf('=');
				if (eq > 0) {
					q[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
				}
			}
			return q;
		}

		/// <summary>The page for a URL, or null for one the service doesn't have.</summary>
		public byte[] Page(Uri url, ref string contentType)
		{
			Dictionary<string, string> q = Query(url);
			string s;
			q.TryGetValue("s", out s);
			string host = url.Host.ToLowerInvariant();
			string path = url.AbsolutePath;
			if (host == "www.handango.com") {
				return Html("<h3>Secure Buy</h3><p>Order for STQ: unpaid. No payment has been received, so no registration key is issued.</p>");
			}
			if (host == "ichart.finance.yahoo.com" && (path == "/z" || path == "/h")) {
				contentType = "image/png";
				string range, size;
				q.TryGetValue("t", out range);
				q.TryGetValue("z", out size);
				return Chart(s, path == "/h" ? "5d" : range, path == "/h" ? "s" : size);
			}
			if (host != "finance.yahoo.com") {
				return null;
			}
			lock (this) {
				if (path == "/d/quotes.csv") {
					contentType = "application/octet-stream";
					return Encoding.ASCII.GetBytes(Quotes(s, q["f"]));
				}
				if (path == "/dnh") {
					contentType = "text/plain";
					return Encoding.UTF8.GetBytes(Headlines(s, int.Parse(q["n"], us)));
				}
				if (path.StartsWith("/news/")) {
					return Article(path.Substring(6));
				}
				if (path == "/lookup") {
					string type, where;
					q.TryGetValue("t", out type);
					q.TryGetValue("m", out where);
					return LookUp(s, type, where);
				}
				if (path == "/actives") {
					return Actives(q["e"]);
				}
				if (path == "/q/co") {
					return Competitors(s);
				}
				if (path == "/q/pr") {
					return Profile(s);
				}
				if (path == "/q") {
					return AfterHours(s);
				}
			}
			return null;
		}

		static byte[] Html(string body)
		{
			return Encoding.UTF8.GetBytes("<html><head><title>Quotes</title></head><body>" + body + "</body></html>");
		}

		static string Link(string symbol)
		{
			return "<a href=\"/q?s=" + symbol.Replace("^", "%5E") + "\">" + symbol + "</a>";
		}

		static DateTime NewYorkNow()
		{
			return TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("America/New_York"));
		}

		/// <summary>One step of the price's random walk: at most half a percent.</summary>
		void Move(Instrument i)
		{
			i.Price = Math.Round(i.Price * (1 + (random.NextDouble() - 0.5) / 100), 2);
			i.High = Math.Max(i.High, i.Price);
			i.Low = Math.Min(i.Low, i.Price);
			if (i.Volume > 0) {
				i.Volume += random.Next(1000, 50000);
			}
		}

		static string N(double d)
		{
			return d.ToString("0.00", us);
		}

		/// <summary>A CSV line a symbol, its fields in the order of the f= letters.</summary>
		string Quotes(string symbols, string format)
		{
			List<string> letters = new List<string>();
			for (int k = 0; k < format.Length; k++) {
				string letter = format.Substring(k, 1);
				if (k + 1 < format.Length && char.IsDigit(format[k + 1])) {
					letter += format[++k];
				}
				letters.Add(letter);
			}
			DateTime ny = NewYorkNow();
			StringBuilder csv = new StringBuilder();
			foreach (string symbol in symbols.Split(' ')) {
				if (symbol == "") {
					continue;
				}
				Instrument i;
				market.TryGetValue(symbol, out i);
				if (i != null) {
					Move(i);
				}
				List<string> fields = new List<string>();
				foreach (string letter in letters) {
					if (letter == "s") {
						fields.Add("\"" + (i == null ? symbol.ToUpperInvariant() : i.Symbol) + "\"");
					} else if (i == null) {
						fields.Add(letter == "n" ? "\"" + symbol.ToUpperInvariant() + "\"" : "N/A");
					} else {
						fields.Add(Field(i, letter, ny));
					}
				}
				csv.Append(string.Join(",", fields.ToArray())).Append("\r\n");
			}
			return csv.ToString();
		}

		static string Field(Instrument i, string letter, DateTime ny)
		{
			switch (letter) {
				case "l1": return N(i.Price);
				// d1 and t1 give the current New York date and time, while the real service gave
				// those of the last trade.
				case "d1": return "\"" + ny.ToString("M/d/yyyy", us) + "\"";
				case "t1": return "\"" + ny.ToString("h:mm", us) + ny.ToString("tt", us).ToLowerInvariant() + "\"";
				case "c1": return (i.Price >= i.PrevClose ? "+" : "") + N(i.Price - i.PrevClose);
				case "o": return N(i.Open);
				case "h": return N(i.High);
				case "g": return N(i.Low);
				case "v": return i.Volume.ToString(us);
				case "j": return N(i.Low52);
				case "k": return N(i.High52);
				case "e": return i.Eps == 0 ? "N/A" : N(i.Eps);
				case "r": return i.Eps <= 0 ? "N/A" : N(i.Price / i.Eps);
				case "n": return "\"" + i.Name + "\"";
				// Ask and bid are always two cents either side of the last price (N/A for type I),
				// while the real service gave the market's own quotes.
				case "a": return i.Type == "I" ? "N/A" : N(i.Price + 0.02);
				case "b": return i.Type == "I" ? "N/A" : N(i.Price - 0.02);
				// Any other letter gives N/A here, though the real service filled many more, such
				// as p for the previous close.
				default: return "N/A";
			}
		}

		/// <summary>
		/// Tab-separated headlines, newest first, at most n: the date, '*' and the article's
		/// address, the headline, the time in whole seconds since year 1, the source.
		/// </summary>
		string Headlines(string symbol, int n)
		{
			Instrument i;
			if (!market.TryGetValue(symbol, out i)) {
				return "";
			}
			List<string[]> items = new List<string[]>(i.News);
			items.AddRange(marketNews);
			StringBuilder page = new StringBuilder();
			DateTime now = DateTime.UtcNow;
			for (int k = 0; k < items.Count && k < n; k++) {
				// Times are invented, 47 minutes apart going back from now, and every link points
				// at this stub's own article pages.
				DateTime time = now.AddMinutes(-47 * (k + 1));
				page.Append(time.ToString("ddd MMM d HH:mm:ss yyyy", us)).Append('\t')
					.Append("*http://finance.yahoo.com/news/").Append(i.Symbol.Replace("^", "%5E")).Append('-').Append(k).Append(".html\t")
					.Append(items[k][0]).Append('\t')
					.Append((time.Ticks / 10000000L).ToString(us)).Append('\t')
					.Append(items[k][1]).Append('\n');
			}
			return page.ToString();
		}

		byte[] Article(string name)
		{
			int dash = name.LastIndexOf('-');
			int k;
			Instrument i;
			if (dash < 0 || !name.EndsWith(".html") || !int.TryParse(name.Substring(dash + 1, name.Length - dash - 6), out k) ||
				!market.TryGetValue(Uri.UnescapeDataString(name.Substring(0, dash)), out i)) {
				return null;
			}
			List<string[]> items = new List<string[]>(i.News);
			items.AddRange(marketNews);
			if (k >= items.Count) {
				return null;
			}
			return Encoding.UTF8.GetBytes("<html><head><title>" + items[k][0] + "</title>" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"/news/style.css\">" +
				"<script type=\"text/javascript\">var counter = 1;</script></head><body>" +
				"<div class=\"story\"><h2>" + items[k][0] + "</h2>" +
				"<img src=\"http://finance.yahoo.com/news/photo.jpg\" alt=\"photo\">" +
				"<span class=\"byline\">" + items[k][1] + "</span>" +
				"<p>" + i.Name + " (" + i.Symbol + ") last traded at " + N(i.Price) + ", " + (i.Price >= i.PrevClose ? "up " : "down ") +
				N(Math.Abs(i.Price - i.PrevClose)) + " from the previous close of " + N(i.PrevClose) + ".</p>" +
				"<p>" + i.Summary + "</p></div></body></html>");
		}

		byte[] LookUp(string name, string type, string where)
		{
			StringBuilder rows = new StringBuilder();
			List<string> found = new List<string>();
			foreach (Instrument i in instruments) {
				if (name == null || name == "" ||
					(i.Symbol.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0 && i.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0)) {
					continue;
				}
				if ((type != null && type != i.Type) || (where == "US" && i.Market != "US")) {
					continue;
				}
				rows.Append("<tr><td>" + Link(i.Symbol) + "</td><td>" + i.Name + "</td><td>" + i.Exchange + "</td></tr>");
				found.Add(i.Symbol.Replace("^", "%5E"));
			}
			string all = "<a href=\"/q?s=" + string.Join("+", found.ToArray()) + "\">View Quotes for All Above Symbols</a>";
			return Html("<table><tr><th>Symbol</th><th>Name</th><th>Exchange</th></tr>" + rows + "</table>" + (found.Count > 0 ? all : "<p>No results.</p>"));
		}

		byte[] Actives(string exchange)
		{
			string name = exchange == "nq" ? "NYSE" : exchange == "o" ? "Nasdaq" : exchange == "aq" ? "AMEX" : null;
			if (name == null) {
				return null;
			}
			List<Instrument> list = instruments.FindAll(delegate(Instrument i) { return i.Exchange == name; });
			list.Sort(delegate(Instrument a, Instrument b) { return b.Volume.CompareTo(a.Volume); });
			StringBuilder page = new StringBuilder("<table><tr><th class=\"first\">Symbol</th><th class=\"second name\">Name</th><th>Volume</th></tr>");
			foreach (Instrument i in list) {
				page.Append("<tr class=\"alt\"><td class=\"first\">" + Link(i.Symbol) + "</td><td class=\"second name\">" + i.Name +
					"</td><td>" + i.Volume.ToString("N0", us) + "</td></tr>");
			}
			return Html(page + "</table>");
		}

		byte[] Competitors(string symbol)
		{
			Instrument self;
			if (symbol == null || !market.TryGetValue(symbol, out self)) {
				return Html("<p>There is no Competitors data for " + symbol + ".</p>");
			}
			// Market cap and P/S are always N/A here, where the real page gave figures.
			StringBuilder page = new StringBuilder("<table><tr><th>Direct Competitor Comparison</th><th>Market Cap</th><th>P/S</th></tr>");
			foreach (Instrument i in instruments) {
				if (i != self && i.Industry == self.Industry && i.Type == self.Type) {
					page.Append("<tr><td>" + Link(i.Symbol) + "<br><small> = " + i.Name + "</small></td><td>N/A</td><td>N/A</td></tr>");
				}
			}
			return Html(page + "</table><table><tr><td>Industry</td><td>" + self.Industry + "</td></tr></table>");
		}

		byte[] Profile(string symbol)
		{
			Instrument i;
			if (symbol == null || !market.TryGetValue(symbol, out i)) {
				return Html("<p>There is no Profile data for " + symbol + ".</p>");
			}
			return Html("<table><tr><th><b>BUSINESS SUMMARY</b></th></tr><tr><td>" + i.Summary + "</td></tr></table>");
		}

		/// <summary>The quote page, with the pre-market or after-hours block where there is one.</summary>
		byte[] AfterHours(string symbol)
		{
			Instrument i;
			if (symbol == null || !market.TryGetValue(symbol, out i)) {
				return Html("<p>No such ticker symbol.</p>");
			}
			StringBuilder page = new StringBuilder("<h2>" + i.Name + " (" + i.Symbol + ")</h2><table><tr><td>Last Trade:</td><td>" + N(i.Price) + "</td></tr></table>");
			if (i.AfterHoursMove != 0) {
				DateTime ny = NewYorkNow();
				bool pre = ny.TimeOfDay < new TimeSpan(9, 30, 0);
				// The after-hours price is the last price moved by the instrument's fixed
				// percentage, and it is shown at any hour, not only outside trading.
				double change = Math.Round(i.Price * i.AfterHoursMove / 100, 2);
				page.Append("<table><tr><td>" + (pre ? "Pre-Market" : "After Hours") + ":</td><td><b>" + N(i.Price + change) + "</b> " +
					"<img alt=\"" + (change < 0 ? "Down" : "Up") + "\"> " + N(Math.Abs(change)) + " (" + N(Math.Abs(i.AfterHoursMove)) + "%) as of " +
					ny.ToString("h:mm", us) + ny.ToString("tt", us) + " EST</td></tr></table>");
			}
			return Html(page.ToString());
		}

		/// <summary>The symbol's price line over the range, in the size asked for, as a PNG.</summary>
		byte[] Chart(string symbol, string range, string size)
		{
			Instrument i;
			if (symbol == null || !market.TryGetValue(symbol, out i)) {
				return null;
			}
			int width = size == "l" ? 512 : size == "s" ? 192 : 320;
			int height = width * 9 / 16;
			int points = range == "1d" ? 78 : range == "5d" ? 120 : 150;
			// The same symbol and range draw the same line, ending at the current price.
			Random walk = new Random((symbol + range).GetHashCode());
			double[] prices = new double[points];
			prices[points - 1] = i.Price;
			for (int k = points - 2; k >= 0; k--) {
				prices[k] = Math.Min(i.High52, Math.Max(i.Low52, prices[k + 1] * (1 + (walk.NextDouble() - 0.5) / 40)));
			}
			double min = double.MaxValue, max = double.MinValue;
			foreach (double p in prices) {
				min = Math.Min(min, p);
				max = Math.Max(max, p);
			}
			using (Bitmap bmp = new Bitmap(width, height))
			using (Graphics g = Graphics.FromImage(bmp))
			using (Font font = new Font(FontFamily.GenericSansSerif, 8)) {
				g.Clear(Color.White);
				g.DrawRectangle(Pens.Gray, 0, 0, width - 1, height - 1);
				g.DrawString(i.Symbol + " " + range + "  " + N(min) + " - " + N(max), font, Brushes.Black, 4, 2);
				PointF[] line = new PointF[points];
				for (int k = 0; k < points; k++) {
					line[k] = new PointF(4 + k * (width - 8f) / (points - 1),
						height - 6 - (float)((prices[k] - min) / Math.Max(max - min, 0.01) * (height - 28)));
				}
				g.DrawLines(new Pen(Color.Blue, 2), line);
				MemoryStream png = new MemoryStream();
				bmp.Save(png, ImageFormat.Png);
				return png.ToArray();
			}
		}

		public static void Main(string[] args)
		{
			string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "market.txt");
			int port = new FinanceServer(data).Start(args.Length > 0 ? int.Parse(args[0]) : 8642);
			Console.WriteLine("finance stand-in listening on 127.0.0.1:" + port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}

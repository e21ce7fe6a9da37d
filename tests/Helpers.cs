using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ticker_app.stubs;
using Xunit;

namespace ticker_app.Tests
{
	[CollectionDefinition("STQ")]
	public class StqCollection : ICollectionFixture<StqFixture> { }

	/// <summary>
	/// Starts the finance stand-in and points the downloads at it, gives the device stand-ins
	/// their folders, runs all forms on one thread, and leaves the registry and the install
	/// folder as it found them.
	/// </summary>
	public class StqFixture : IDisposable
	{
		public const string Install = "/Program Files/STQ";
		public static FinanceServer Finance;
		public static string Queues, Outbox;
		static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		readonly Dictionary<string, byte[]> installFiles = new Dictionary<string, byte[]>();
		readonly bool installExisted;
		readonly Dictionary<string, object> stqValues, homeValues;

		public StqFixture()
		{
			Finance = new FinanceServer(Path.Combine(Path.GetDirectoryName(typeof(StqFixture).Assembly.Location), "market.txt"));
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Finance.Start(0));
			string temp = Path.Combine(Path.GetTempPath(), "stq-tests-" + Guid.NewGuid().ToString("N"));
			Queues = Path.Combine(temp, "queues");
			Outbox = Path.Combine(temp, "sms-outbox.txt");
			Directory.CreateDirectory(Queues);
			Environment.SetEnvironmentVariable("COREDLL_QUEUES", Queues);
			Environment.SetEnvironmentVariable("SMS_OUTBOX", Outbox);
			installExisted = Directory.Exists(Install);
			Directory.CreateDirectory(Install);
			foreach (string f in Directory.GetFiles(Install)) {
				installFiles[f] = File.ReadAllBytes(f);
			}
			stqValues = Save(Registry.LocalMachine, "Software\\stq");
			homeValues = Save(Registry.CurrentUser, "ControlPanel\\Home");
			Thread gui = new Thread(delegate() { foreach (Action a in work.GetConsumingEnumerable()) a(); });
			gui.IsBackground = true;
			gui.SetApartmentState(ApartmentState.STA);
			gui.Start();
		}

		static Dictionary<string, object> Save(RegistryKey root, string path)
		{
			using (RegistryKey key = root.OpenSubKey(path)) {
				return key == null ? null : key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
			}
		}

		static void Restore(RegistryKey root, string path, Dictionary<string, object> values)
		{
			root.DeleteSubKeyTree(path, false);
			if (values != null) {
				using (RegistryKey key = root.CreateSubKey(path)) {
					foreach (KeyValuePair<string, object> v in values) key.SetValue(v.Key, v.Value);
				}
			}
		}

		/// <summary>Runs a test's forms on the one GUI thread.</summary>
		public static void Gui(Action test)
		{
			Exception failure = null;
			ManualResetEvent done = new ManualResetEvent(false);
			work.Add(delegate() {
				try { test(); } catch (Exception e) { failure = e; }
				foreach (Main m in Application.OpenForms.OfType<Main>().ToArray()) m.Close();
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
				done.Set();
			});
			done.WaitOne();
			if (failure != null) throw new TargetInvocationException(failure.Message, failure);
		}

		public void Dispose()
		{
			Restore(Registry.LocalMachine, "Software\\stq", stqValues);
			Restore(Registry.CurrentUser, "ControlPanel\\Home", homeValues);
			foreach (string f in Directory.GetFiles(Install)) {
				if (!installFiles.ContainsKey(f)) File.Delete(f);
			}
			foreach (KeyValuePair<string, byte[]> f in installFiles) File.WriteAllBytes(f.Key, f.Value);
			if (!installExisted) Directory.Delete(Install);
			Directory.Delete(Path.GetDirectoryName(Queues), true);
		}
	}

	/// <summary>What the tests do to the program as a user would, and look at.</summary>
	public static class T
	{
		public static bool Pump(Func<bool> until, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!until()) {
				if (DateTime.Now > end) return false;
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		public static object Get(object o, string field)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null) return f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, field);
		}

		public static void Call(object o, string method, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType) {
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
					args.Select(a => a.GetType()).ToArray(), null);
				if (m != null) { m.Invoke(o, args); return; }
			}
			throw new MissingMethodException(o.GetType().Name, method);
		}

		public static void Click(object form, string menuItem)
		{
			((MenuItem)Get(form, menuItem)).PerformClick();
		}

		public static void Key(Control c, Keys key, bool up = false)
		{
			Call(c, up ? "OnKeyUp" : "OnKeyDown", new KeyEventArgs(key));
		}

		public static F Open<F>() where F : Form
		{
			return Application.OpenForms.OfType<F>().LastOrDefault();
		}

		public static Form MessageBox()
		{
			return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm");
		}

		public static string Text(Form messageBox)
		{
			return (string)Get(messageBox, "msgbox_text");
		}

		public static string Labels(Control f)
		{
			return string.Join("|", f.Controls.OfType<Label>().Select(l => l.Text));
		}

		public static Tuple<Func<bool>, Action> Step(Func<bool> ready, Action act)
		{
			return Tuple.Create(ready, act);
		}

		/// <summary>A step that waits for form F and then acts on it.</summary>
		public static Tuple<Func<bool>, Action> On<F>(Action<F> act) where F : Form
		{
			return Step(() => Open<F>() != null && Open<F>().Visible, () => act(Open<F>()));
		}

		/// <summary>A step that answers the next message box, keeping its text in said.</summary>
		public static Tuple<Func<bool>, Action> Answer(DialogResult result, List<string> said = null)
		{
			return Step(() => MessageBox() != null && MessageBox().Visible, delegate() {
				Form mb = MessageBox();
				if (said != null) said.Add(Text(mb));
				mb.DialogResult = result;
			});
		}

		/// <summary>
		/// Runs start, which shows modal forms, while a timer plays the steps in order on them;
		/// fails unless every step ran.
		/// </summary>
		public static void Modal(Action start, params Tuple<Func<bool>, Action>[] steps)
		{
			int next = 0;
			bool queued = false;
			// Steps run from the message queue, not inside the tick, so one that opens a modal
			// form leaves the timer free to play the next steps on it.
			Control invoker = new Control();
			invoker.CreateControl();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate {
				if (!queued && next < steps.Length && steps[next].Item1()) {
					Action act = steps[next++].Item2;
					queued = true;
					invoker.BeginInvoke((Action)delegate { queued = false; act(); });
				}
			};
			timer.Start();
			start();
			Assert.True(Pump(() => next == steps.Length), "step " + next + " of " + steps.Length + " never came");
			timer.Dispose();
			invoker.Dispose();
		}

		public static void Settings(string symbols, string firstRun = null)
		{
			Registry.LocalMachine.DeleteSubKeyTree("Software\\stq", false);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\stq")) {
				key.SetValue("Symbols", symbols);
				key.SetValue("UpdateInterval", "-1");
				key.SetValue("USMarket", "True");
				key.SetValue("StreamOn", "False");
				key.SetValue("FirstRun", firstRun ?? DateTime.Now.ToString("yyyy-MM-dd"));
			}
		}

		public static object Setting(string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\stq")) {
				return key == null ? null : key.GetValue(name);
			}
		}

		/// <summary>Main as the program shows it, with these symbols saved, once their quotes are in.</summary>
		public static Main Main(string symbols, string firstRun = null)
		{
			Settings(symbols, firstRun);
			Main main = new Main();
			main.Show();
			Assert.True(Pump(() => Quoted(main)), "no quotes");
			return main;
		}

		public static bool Quoted(Main main)
		{
			return main.stocksArray.Cast<stockInfo>().All(s => s.lastTrade > 0) && !((System.Windows.Forms.Timer)Get(main, "waitResponseTimer")).Enabled;
		}

		public static string[] Listed(Main main)
		{
			return main.slv.localStocksArray.Cast<stockInfo>().Select(s => s.symbol).ToArray();
		}

		public static stockInfo Stock(Main main, string symbol)
		{
			return main.stocksArray.Cast<stockInfo>().First(s => s.symbol == symbol);
		}

		/// <summary>
		/// Writes a home-screen layout in a folder of its own and points the home-screen setting
		/// at it, as the device names it (with backslashes). Returns that folder, so named.
		/// </summary>
		public static string HomeLayout(string folder, string xml)
		{
			string dir = Path.Combine(Path.GetDirectoryName(StqFixture.Queues), folder);
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "home.xml"), xml);
			Registry.CurrentUser.CreateSubKey("ControlPanel\\Home").SetValue("Scheme", dir.Replace('/', '\\') + "\\home.xml");
			return dir;
		}

		/// <summary>
		/// Runs start with the downloads pointed at a server of the test's own, which answers the
		/// one request with first at once and with rest once the returned event is set. Returns,
		/// with the downloads pointed back, once first is sent.
		/// </summary>
		public static ManualResetEvent Stall(Action start, string first, string rest)
		{
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			ManualResetEvent sent = new ManualResetEvent(false), release = new ManualResetEvent(false);
			Thread answer = new Thread(delegate() {
				using (TcpClient client = server.AcceptTcpClient()) {
					NetworkStream s = client.GetStream();
					s.Read(new byte[4096], 0, 4096);
					byte[] b = Encoding.ASCII.GetBytes(first);
					s.Write(b, 0, b.Length);
					sent.Set();
					release.WaitOne();
					b = Encoding.ASCII.GetBytes(rest);
					s.Write(b, 0, b.Length);
				}
				server.Stop();
			});
			answer.IsBackground = true;
			answer.Start();
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
			try {
				start();
				Assert.True(Pump(() => sent.WaitOne(0)), "no download came");
			} finally {
				WebRequest.DefaultWebProxy = proxy;
			}
			return release;
		}

		public static int Requests(string part)
		{
			lock (StqFixture.Finance.Requests) {
				return StqFixture.Finance.Requests.Count(r => r.Contains(part));
			}
		}
	}
}

/*
 * Runs a Truth or Dare page: at construction it loads truth and dare prompts from embedded
 * resources or from a "TOD" folder under the platform path, drops lines starting with "<!--", and
 * can relabel controls from an XML language file. Handlers pick a random player different from the
 * previous one, or a random prompt that is optionally removed afterwards. Settings come from the
 * Config read in init, and the placeholder texts saved at the end of init are reused whenever a
 * new player is chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using PartyBox.Helper;
using PartyBox.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace PartyBox {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TOD : ContentPage {
		private const string TAG = "obvovan-PTB";

		private Config settings;

		private List<string> truth = new List<string>();
		private List<string> dare = new List<string>();
		private List<string> player = new List<string>();

		/// <summary>
		/// -1 matches no index, so the first player pick is accepted on the first draw.
		/// </summary>
		private int lastPlayer = -1;
		private Random rnd = new Random();
		private string tbDummy = "";
		private string tbPlayerDummy = "";

		public TOD() {
			InitializeComponent();
			init();
		}

		private void init() {
			settings = new Config();
			// The next-player button is shown only when the config supplies at least one player.
			player = settings.player;
			if(player != null && player.Count > 0)
				this.nextPlayer.IsVisible = true;

			string path = System.IO.Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "TOD");

			// Embedded resources are used when the setting forces it or the folder is absent;
			// otherwise the folder must hold both tod-truth.txt and tod-dare.txt.
			if (settings.useAssembly || !Directory.Exists(path)) {
				// load internal
				Assembly assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;

				string tod = "";

				Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.TOD.tod-truth.txt");
				using (var reader = new System.IO.StreamReader(stream)) {
					tod = reader.ReadToEnd();
				}

				// Splitting with StringSplitOptions.None keeps empty lines, e.g. "a\nb\n" gives
				// "a", "b" and "".
				truth.AddRange(tod.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
				List<string> remove = new List<string>();

				// Matches are collected first and removed afterwards, since removing from a List
				// while enumerating it throws.
				foreach (string s in truth) {
					if (s.StartsWith("<!--")) {
						remove.Add(s);
						continue;
					}
				}

				foreach (string s in remove) {
					truth.Remove(s);
				}

				stream = assembly.GetManifestResourceStream("PartyBox.Resources.TOD.tod-dare.txt");
				using (var reader = new System.IO.StreamReader(stream)) {
					tod = reader.ReadToEnd();
				}

				dare.AddRange(tod.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
				remove = new List<string>();
				foreach (string s in dare) {
					if (s.StartsWith("<!--")) {
						remove.Add(s);
						continue;
					}
				}

				foreach (string s in remove) {
					dare.Remove(s);
				}
			} else {
				string tod = File.ReadAllText(System.IO.Path.Combine(path, "tod-truth.txt"));
				truth.AddRange(tod.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
				List<string> remove = new List<string>();
				foreach (string s in truth) {
					if (s.StartsWith("<!--")) {
						remove.Add(s);
						continue;
					}
				}

				foreach (string s in remove) {
					truth.Remove(s);
				}

				tod = File.ReadAllText(System.IO.Path.Combine(path, "tod-dare.txt"));
				dare.AddRange(tod.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
				remove = new List<string>();
				foreach (string s in dare) {
					if (s.StartsWith("<!--")) {
						remove.Add(s);
						continue;
					}
				}

				foreach (string s in remove) {
					dare.Remove(s);
				}
			}

			Log.Warning(TAG, "should translate " + settings.translate.ToString());
			if (settings.translate)
				translate();

			// In truth-only mode the dare button also shows the truth label and draws truth
			// prompts.
			if (settings.todOnlyTruth) {
				btnDare.Text = btnTruth.Text;
				btnDare.Clicked += BtnTruth_Clicked;
			}

			// Read after translate() so the saved placeholders hold the translated texts.
			tbDummy = question.Text;
			// Drops the last character of the button text; the chosen player's name is appended
			// after it in Next_Clicked.
			tbPlayerDummy = nextPlayer.Text.Substring(0, nextPlayer.Text.Length - 1);
		}

		private void translate() {
			string path = "lang/tod/";
			string lang = "";

			// Reads obvovan-partybox.lang from disk unless the setting forces the embedded copy or
			// that file is absent.
			if (settings.useAssembly || !File.Exists(System.IO.Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"))) {
				// load internal
				Log.Warning(TAG, "reading language from assembly...");
				Assembly assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
				Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.obvovan-partybox.lang");
				using (var reader = new System.IO.StreamReader(stream)) {
					lang = reader.ReadToEnd();
				}
			} else {

				lang = File.ReadAllText(System.IO.Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"));
			}

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(lang);

			// Labels and buttons sit in separate try blocks, so a missing node ends only its own
			// section; entries after the failing one are skipped and the error is logged.
			try {
				var labels = xmlDoc.SelectSingleNode(path + "label").ChildNodes;

				foreach (XmlNode node in labels) {
					var name = node.SelectSingleNode("name").InnerText;
					var text = node.SelectSingleNode("text").InnerText;

					// Controls are looked up by their XAML name inside the element named page.
					var label = this.page.FindByName<Label>(name);
					label.Text = text;
				}
			} catch (Exception e) {
				Log.Warning(TAG, e.Message);
			}

			try {
				var buttons = xmlDoc.SelectSingleNode(path + "button").ChildNodes;

				foreach (XmlNode node in buttons) {
					var name = node.SelectSingleNode("name").InnerText;
					var text = node.SelectSingleNode("text").InnerText;

					var button = this.page.FindByName<Button>(name);
					button.Text = text;
				}
			} catch (Exception e) {
				Log.Warning(TAG, e.Message);
			}
		}

		private void Next_Clicked(object sender, EventArgs e) {
			if (player == null || player.Count <= 0)
				return;

			int counter = 0;
			int selected = lastPlayer;

			// Up to 25 draws try to find an index other than the last one; with a single player
			// the name is set on the first click and then stays unchanged.
			while (selected == lastPlayer && counter < 25) {
				selected = getRnd(0, player.Count);

				if (selected != lastPlayer)
					nextPlayer.Text = tbPlayerDummy + player[selected];

				counter++;
			}

			lastPlayer = selected;

			// Clears any prompt shown for the previous player by restoring the saved placeholder.
			question.Text = tbDummy;
		}

		private void BtnTruth_Clicked(object sender, EventArgs e) {
			if (truth.Count == 0)
				return;
			// Random.Next excludes the upper bound, so the index runs from 0 to Count - 1.
			int selected = getRnd(0, truth.Count);
			question.Text = truth[selected];
			// Remove deletes the first entry equal to the shown text, which may be an earlier
			// duplicate of it.
			if (settings.todRemoveQuestion)
				truth.Remove(truth[selected]);
		}

		private void BtnDare_Clicked(object sender, EventArgs e) {
			if (dare.Count == 0)
				return;
			int selected = getRnd(0, dare.Count);
			question.Text = dare[selected];
			if (settings.todRemoveQuestion)
				dare.Remove(dare[selected]);
		}

		private int getRnd(int min, int max) {
			return rnd.Next(min, max);
		}

		private void Instructions_Clicked(object sender, EventArgs e) {
			// Reads a new Config here instead of using the one loaded in init.
			Config settings = new Config();
			string path = DependencyService.Get<IGetPath>().GetPath();

			Assembly assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;

			string ins = "";
			if (!settings.useAssembly && File.Exists(System.IO.Path.Combine(path, "TOD/instructions.txt"))) {
				ins = File.ReadAllText(System.IO.Path.Combine(path, "TOD/instructions.txt"));
			} else {
				System.IO.Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.TOD.instructions.txt");
				using (var reader = new System.IO.StreamReader(stream)) {
					ins = reader.ReadToEnd();
				}
			}
			// The alert task is not awaited, so the handler returns while the dialog is still
			// open.
			DisplayAlert("INFO", ins, "OK");
		}
	}
}

/*
 * Sets up a page where players are added and removed by name, optionally relabels its labels and
 * buttons from an XML language file, and on start writes the chosen options and player list into a
 * Config object before opening the TOD page. Translation runs once in the constructor, after
 * InitializeComponent, because it looks up named controls. The entry box is the input for both
 * adding and removing, and selecting a list item copies its text into it.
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

namespace PartyBox
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TOD_Menu : ContentPage
	{
		const string TAG = "obvovan-PTB";
		Config settings;
		List<string> player = new List<string>();

		public TOD_Menu()
		{
			InitializeComponent();

			init();
		}

		void init()
		{
			settings = new Config();

			Log.Warning(TAG, "should translate " + settings.translate);
			if (settings.translate) translate();
		}

		void translate()
		{
			string prefix = "lang/todmenu/";
			string LanguageText = "";

			// The embedded resource is used when settings ask for it or when no language file
			// exists in the folder returned by the IGetPath service; otherwise that file is read.
			if (settings.useAssembly || !File.Exists(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang")))
			{
				Log.Warning(TAG, "reading language from assembly...");
				Assembly assembly = typeof(LoadResourceText).GetTypeInfo().Assembly;
				Stream stream = assembly.GetManifestResourceStream("PartyBox.Resources.obvovan-partybox.lang");
				using (var reader = new StreamReader(stream))
				{
					LanguageText = reader.ReadToEnd();
				}
			}
			else
			{
				LanguageText = File.ReadAllText(Path.Combine(DependencyService.Get<IGetPath>().GetPath(), "obvovan-partybox.lang"));
			}
			XmlDocument obvovanLanguageFile = new XmlDocument();
			obvovanLanguageFile.LoadXml(LanguageText);

			// Labels and buttons each have their own try, so a missing section or an unknown
			// control name stops only the rest of that section and is logged, and the other
			// section still runs.
			try
			{
				XmlNodeList labels = obvovanLanguageFile.SelectSingleNode(prefix + "label").ChildNodes;
				foreach (XmlNode label in labels)
				{
					string name = label.SelectSingleNode("name").InnerText;
					string text = label.SelectSingleNode("text").InnerText;
					Label lb = page.FindByName<Label>(name);
					lb.Text = text;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(TAG, ex.Message);
			}

			try
			{
				XmlNodeList btns = obvovanLanguageFile.SelectSingleNode(prefix + "button").ChildNodes;
				foreach (XmlNode btn in btns)
				{
					string name = btn.SelectSingleNode("name").InnerText;
					string text = btn.SelectSingleNode("text").InnerText;
					Button button = page.FindByName<Button>(name);
					button.Text = text;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(TAG, ex.Message);
			}
		}

		void ButtonPlus_Clicked(object sender, EventArgs e)
		{
			// Blank names and duplicates are ignored; Contains compares case-sensitively, so "Ann"
			// and "ann" can both be added.
			if (!player.Contains(edAddPlayer.Text) && !String.IsNullOrWhiteSpace(edAddPlayer.Text))
			{
				player.Add(edAddPlayer.Text);
				updateList();
			}
		}

		void ButtonMinus_Clicked(object sender, EventArgs e)
		{
			if (player.Contains(edAddPlayer.Text) && !String.IsNullOrWhiteSpace(edAddPlayer.Text))
			{
				player.Remove(edAddPlayer.Text);
				updateList();
			}

		}

		void updateList()
		{
			// ItemsSource is set to null first because the same list object was changed in place,
			// and reassigning it unchanged may not refresh the ListView.
			playerListView.ItemsSource = null;
			playerListView.ItemsSource = player;
			edAddPlayer.Text = "";
		}

		void PlayerListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			 // SelectedItem can be null, for example when the selection is cleared.
			 if (e.SelectedItem != null) edAddPlayer.Text = e.SelectedItem.ToString();
		}

		void BtnStart_Clicked(object sender, EventArgs e)
		{
			settings.todRemoveQuestion = cbRemoveQuestion.IsChecked;
			settings.todOnlyTruth = cbOnlyTruth.IsChecked;
			settings.player = player;

			Navigation.PushAsync(new TOD());
		}
	}
}

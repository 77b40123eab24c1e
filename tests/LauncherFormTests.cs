/*
 * xUnit tests that drive LauncherForm through its config file, each test in its own temporary
 * working folder. The constructor creates that folder and moves into it, Start writes
 * launcher/launcher.cfg before building and showing the form, and Dispose restores the old
 * directory and deletes the folder. The current directory is shared by the whole process, so
 * parallel runs are turned off for the assembly. The game tests write a shell script and mark it
 * executable with chmod, so they need a Unix-like system.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace launcher.Tests
{
	// Each test runs the launcher in a fresh game folder that holds its launcher/launcher.cfg.
	public class LauncherFormTests : IDisposable
	{
		readonly string oldDirectory = Directory.GetCurrentDirectory();
		/// <summary>
		/// A new GUID gives each test instance its own folder name, so tests do not share files.
		/// </summary>
		readonly string gameFolder = Path.Combine(Path.GetTempPath(), "launcher-test-" + Guid.NewGuid().ToString("N"));

		// The test's own game: a fixed -dlcmod answer, and other arguments recorded in args.txt, which
		// appears only once it is whole.
		const string Game = "#!/bin/sh\nif [ \"$1\" = \"-dlcmod\" ]; then\nprintf 'DLC:\\n*\\nNorth|north\\nbroken line\\nTrade|trade\\n*\\nMod:\\nBig Map|bigmap\\n*\\nSmall|small\\n*\\nDLC:\\n'\nexit 0\nfi\necho \"$*\" > args.tmp && mv args.tmp args.txt\n";

		public LauncherFormTests()
		{
			Directory.CreateDirectory(Path.Combine(gameFolder, "launcher"));
			// Relative paths in these tests and in the launcher resolve against this folder, so it
			// must be current before Start writes the config.
			Directory.SetCurrentDirectory(gameFolder);
		}

		public void Dispose()
		{
			// The old directory is restored first so that the process does not stay in a folder
			// that is then deleted.
			Directory.SetCurrentDirectory(oldDirectory);
			Directory.Delete(gameFolder, true);
		}

		LauncherForm Start(string config, params string[] args)
		{
			// The config is written before the constructor runs because the form builds its
			// controls from it while it is constructed.
			File.WriteAllText("launcher/launcher.cfg", config);
			LauncherForm form = new LauncherForm(args);
			form.Show();
			return form;
		}

		void WriteGame()
		{
			File.WriteAllText("game", Game);
			// WaitForExit ensures the script is executable before any test runs it.
			Process.Start("chmod", "+x game").WaitForExit();
		}

		// The form scales its controls from a 6x13 font to the font it has; this gives a config's x, y
		// as they are after that scaling.
		static Point Scaled(Form form, int x, int y)
		{
			SizeF font = form.CurrentAutoScaleDimensions;
			// Example: with a 7x15 font, (400, 300) becomes (round(466.67), round(346.15)) = (467,
			// 346).
			return new Point((int) Math.Round(x * font.Width / 6), (int) Math.Round(y * font.Height / 13));
		}

		static T Find<T>(Control parent, string text) where T : Control
		{
			// Single throws when no control has the text or when more than one does, so a
			// duplicate also fails the test.
			return parent.Controls.OfType<T>().Single(c => c.Text == text);
		}

		[Fact]
		public void WindowTakesTitleAndSizeFromConfig()
		{
			using(LauncherForm form = Start("{\"text\": \"My Game\", \"size\": [400, 300], \"objects\": []}"))
			{
				Assert.Equal("My Game", form.Text);
				// ClientSize is cast to Point so that it can be compared with the scaled pair.
				Assert.Equal(Scaled(form, 400, 300), (Point) form.ClientSize);
			}
		}

		[Fact]
		public void LabelTakesTextPositionAndColour()
		{
			using(LauncherForm form = Start("{\"objects\": [{\"label\": {\"text\": \"Hello\", \"position\": [12, 34], \"rgb\": [255, 0, 16]}}]}"))
			{
				Label label = Find<Label>(form, "Hello");
				Assert.Equal(Scaled(form, 12, 34), label.Location);
				Assert.Equal(Color.FromArgb(255, 0, 16), label.ForeColor);
			}
		}

		[Theory]
		[InlineData("localhost", true)]
		[InlineData("no-such-host.invalid", false)]
		public void LinkButtonIsEnabledOnlyWhenTheHostResolves(string host, bool enabled)
		{
			// The link target stays the same in both cases, so only the host key decides the
			// result; the reserved .invalid name does not resolve.
			string config = "{\"host\": \"" + host + "\", \"objects\": [{\"button\": {\"text\": \"Web\", " +
				"\"function\": {\"type\": \"link\", \"arg\": \"http://localhost/\", \"external\": true}}}]}";
			using(LauncherForm form = Start(config))
			{
				Assert.Equal(enabled, Find<Button>(form, "Web").Enabled);
			}
		}

		[Fact]
		public void ConfigThatIsNotJsonGivesAnEmptyWindow()
		{
			using(LauncherForm form = Start("this is { not json"))
			{
				// The decoder returns null for text that is not JSON, so no objects are created.
				Assert.Empty(form.Controls);
			}
		}

		[Fact]
		public void DlcAndModListsComeFromTheGame()
		{
			WriteGame();
			string config = "{\"dlc_exe\": \"game\", \"objects\": [{\"dlc\": {}}, {\"mod_archive\": {}}]}";
			using(LauncherForm form = Start(config))
			{
				// The lists are expected in config order: the dlc list first, then mod_archive.
				CheckedListBox[] lists = form.Controls.OfType<CheckedListBox>().ToArray();
				// The star before "Mod:" is dropped by both lists.
				Assert.Equal(new object[] { "North", "Trade" }, lists[0].Items.Cast<object>());
				// The script prints a '*' line before North and before Small, which matches the
				// expected checked indices 0 and 1; "broken line" has no '|' and does not appear,
				// and the trailing "DLC:" adds nothing.
				Assert.Equal(new[] { 0 }, lists[0].CheckedIndices.Cast<int>());
				Assert.Equal(new object[] { "Big Map", "Small" }, lists[1].Items.Cast<object>());
				Assert.Equal(new[] { 1 }, lists[1].CheckedIndices.Cast<int>());
			}
		}

		[Fact]
		public void ModComboBoxListsModFilesByName()
		{
			Directory.CreateDirectory("mod");
			File.WriteAllText("mod/a.mod", "name = \"Big Map\"\n");
			// b.mod has an empty name, and the expected list shows its file name "b" in its place.
			File.WriteAllText("mod/b.mod", "name = \"\"\n");
			// A mod file that another program is reading is still listed.
			using(File.OpenRead("mod/a.mod"))
			using(LauncherForm form = Start("{\"objects\": [{\"comboBox\": {\"function\": \"mod\"}}]}"))
			{
				ComboBox box = form.Controls.OfType<ComboBox>().Single();
				Assert.Equal("Default", box.Items[0]);
				// The items after Default are sorted ordinally because file enumeration order is
				// not fixed.
				Assert.Equal(new[] { "Big Map", "b" }, box.Items.Cast<string>().Skip(1).OrderBy(i => i, StringComparer.Ordinal));
				Assert.Equal(0, box.SelectedIndex);
			}
		}

		[Fact]
		public void ModFileWithoutANameLeavesOnlyDefault()
		{
			// The file read last depends on GetFiles order, so the test asks GetFiles which file
			// that is instead of assuming b.mod.
			Directory.CreateDirectory("mod");
			File.WriteAllText("mod/a.mod", "name = \"A\"\n");
			File.WriteAllText("mod/b.mod", "name = \"B\"\n");
			// The file that the launcher reads last, after a good one, has no name.
			File.WriteAllText(new DirectoryInfo("mod").GetFiles("*.mod").Last().FullName, "version = \"1\"\n");
			using(LauncherForm form = Start("{\"objects\": [{\"comboBox\": {\"function\": \"mod\"}}]}"))
			{
				Assert.Equal(new object[] { "Default" }, form.Controls.OfType<ComboBox>().Single().Items.Cast<object>());
			}
		}

		[Fact]
		public void PlayStartsTheGameWithTheChosenModsAndDlc()
		{
			WriteGame();
			Directory.CreateDirectory("mod");
			File.WriteAllText("mod/a.mod", "name = \"A\"\n");
			string config = "{\"dlc_exe\": \"game\", \"objects\": [{\"dlc\": {}}, {\"mod_archive\": {}}, " +
				"{\"comboBox\": {\"function\": \"mod\"}}, {\"button\": {\"text\": \"Play\", " +
				"\"function\": {\"type\": \"launch\", \"arg\": \"game\", \"mods\": true, \"post\": \"exit\"}}}]}";
			using(LauncherForm form = Start(config, "-windowed"))
			{
				CheckedListBox[] lists = form.Controls.OfType<CheckedListBox>().ToArray();
				lists[0].SetItemChecked(0, false);
				lists[1].SetItemChecked(0, true);
				form.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
				Find<Button>(form, "Play").PerformClick();

				// The script writes args.tmp and only then renames it to args.txt, so polling up
				// to 100 times at 100 ms (about 10 s) reads only a complete file.
				for(int wait = 0; wait < 100 && !File.Exists("args.txt"); wait++)
					Thread.Sleep(100);
				// The "post": "exit" setting is expected to hide the form after launch.
				Assert.False(form.Visible);
				// Unchecking North leaves both DLC items unchecked, which gives two -exclude_dlc
				// flags. Checking Big Map adds to Small, which the script had already checked,
				// which gives two -mod= flags. Combo index 1 is a.mod, which gives "-mod a". The
				// launcher's own -windowed argument comes last.
				Assert.Equal("-mod a -mod=bigmap -mod=small -exclude_dlc=north -exclude_dlc=trade -windowed\n", File.ReadAllText("args.txt"));
			}
		}

		[Fact]
		public void SettingsWindowEditsTheSettingsFile()
		{
			// Only lines with '=' get rows and "# comment" is kept unchanged; the spaces around
			// '=' are dropped on save, so "fullscreen = 1" is written back as "fullscreen=1".
			File.WriteAllText("settings.txt", "fullscreen = 1\n# comment\nvolume=80\n");
			string config = "{\"objects\": [{\"button\": {\"text\": \"Settings\", \"function\": " +
				"{\"type\": \"settings\", \"arg\": {\"text\": \"Options\", \"file\": \"settings.txt\"}}}}]}";
			using(LauncherForm form = Start(config))
			{
				Find<Button>(form, "Settings").PerformClick();
				// The settings window is found in Application.OpenForms by the Name that
				// SettingsForm gives itself.
				Form settings = Application.OpenForms.Cast<Form>().Single(f => f.Name == "SettingsForm");
				Assert.Equal(new[] { "fullscreen", "volume" }, settings.Controls.OfType<Label>().Select(l => l.Text));
				TextBox[] values = settings.Controls.OfType<TextBox>().ToArray();
				Assert.Equal(new[] { "1", "80" }, values.Select(t => t.Text));

				values[1].Text = "55";
				Find<Button>(settings, "Save").PerformClick();
				// WriteAllLines ends every line with the system newline, which is '\n' on the
				// Unix-like systems these tests need.
				Assert.Equal("fullscreen=1\n# comment\nvolume=55\n", File.ReadAllText("settings.txt"));
			}
		}
	}
}

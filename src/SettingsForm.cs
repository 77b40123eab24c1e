/*
 * Builds a label and text box for each settings line that contains '=' and skips the other lines.
 * On Save it rewrites only those lines as the trimmed key, '=' and the edited value, leaves the
 * other lines in place, and closes the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace launcher
{
	// Edits the game's settings file: one row a "key=value" line, written back by "Save".
	class SettingsForm :Form
	{
		private string settingsFile;
		private string[] lines = new string[0];
		// One text box a "key=value" line, keyed by that line's index.
		private Dictionary<int, TextBox> valueBoxes = new Dictionary<int, TextBox>();
		
		public void InitializeComponent(Hashtable config)
		{
			SuspendLayout();
			
			ParseConfig.SetText(config, this);
			ParseConfig.SetSize(config, this);
			ParseConfig.SetBackground(config, this);
			this.Name = "SettingsForm";
			
			settingsFile = ParseConfig.AddOsPath((string) config["file"]);
			if(File.Exists(settingsFile))
				lines = File.ReadAllLines(settingsFile);
			
			int top = 10;
			for(int i = 0; i < lines.Length; i++)
			{
				int equals = lines[i].IndexOf('=');
				if(equals < 0)
					continue;
				
				Label keyLabel = new Label();
				keyLabel.AutoSize = true;
				keyLabel.Location = new Point(10, top + 3);
				keyLabel.Name = "label_" + Controls.Count;
				keyLabel.Text = lines[i].Substring(0, equals).Trim();
				Controls.Add(keyLabel);
				
				TextBox valueBox = new TextBox();
				valueBox.Location = new Point(150, top);
				valueBox.Name = "value_" + Controls.Count;
				valueBox.TabIndex = Controls.Count;
				valueBox.Text = lines[i].Substring(equals + 1).Trim();
				Controls.Add(valueBox);
				valueBoxes[i] = valueBox;
				
				top += 26;
			}
			
			Button saveButton = new Button();
			saveButton.Location = new Point(10, top + 4);
			saveButton.Name = "saveButton";
			saveButton.TabIndex = Controls.Count;
			saveButton.Text = "Save";
			saveButton.Click += new EventHandler(SaveSettings);
			Controls.Add(saveButton);
			
			ResumeLayout(false);
			PerformLayout();
		}
		
		void SaveSettings(object sender, EventArgs e)
		{
			foreach(KeyValuePair<int, TextBox> row in valueBoxes)
			{
				string line = lines[row.Key];
				lines[row.Key] = line.Substring(0, line.IndexOf('=')).Trim() + "=" + row.Value.Text;
			}
			File.WriteAllLines(settingsFile, lines);
			Close();
		}
	}
}

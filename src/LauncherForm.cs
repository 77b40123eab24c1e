/*
 * Builds the launcher window from the JSON file launcher/launcher.cfg, which is read in the
 * constructor. InitForm sets the window and checks connectivity before any entry in "objects" is
 * turned into a control, because the button and browser builders read HasInternetConnection. Each
 * button's function table is stored at the same index as the button, and ButtonFunction uses that
 * index to launch a program, open a link or show a settings form. The DLC and mod lists are filled
 * from the output of the configured dlc_exe run with "-dlcmod", which is run at most once per
 * form.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Text;
using JSON;


namespace launcher
{
	class LauncherForm :Form
	{
		
		
		private IContainer components;
		
		
		/// <summary>
		/// Each entry holds the id after '|' for the list item at the same index, so a checked or
		/// unchecked index maps directly to an id when launching.
		/// </summary>
		private List<string> DLC_List = new List<string>();
		private List<string> Mod_List = new List<string>();
		/// <summary>
		/// This is set only after the exe has actually run, so a missing exe is checked again by
		/// the next list that is built.
		/// </summary>
		private bool bHasCheckedForDLCMod = false;
		/// <summary>
		/// Slot 0 holds "default" and the rest hold mod file names; in the normal path each slot
		/// lines up with a combo box item.
		/// </summary>
		private String[] Mods;
		
		
		private bool HasInternetConnection;
		private String hostAdress;
		private string startUrl;
		private string offlineUrl;
		private WebBrowser webBrowser; 
		private List<Button> buttons;
		private List<Hashtable> buttonFunctions;
		private ComboBox modComboBox;
		 
		/// <summary>
		/// If this stays empty, both lists are created with no items.
		/// </summary>
		string DLCModString = "";
		string dlc_mod_exe;
		private String[] _Arguments;
		
		private CheckedListBox modList;
		private CheckedListBox dlcList;
		
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			
			base.Dispose(disposing);
		}
		
		private void InitForm(Hashtable table)
		{
			
			
			if(table.ContainsKey("host"))
				hostAdress = (string) table["host"];
			else
			{
				hostAdress = "www.publisher.example";
			}
			// InitializeComponent sets the flag to true first, so only a failed DNS lookup of the
			// host marks the launcher as offline.
			try
			{
				Dns.GetHostAddresses(hostAdress);
				
			}
			catch
			{
				HasInternetConnection = false;
			}
			
			
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			
			ParseConfig.SetBackground(table, this);
			
			
			if(table.ContainsKey("size"))
			{
				ArrayList size = (ArrayList) table["size"];
				// The JSON decoder yields doubles, so each value is cast to double and then to
				// int; for example [800, 600] gives an 800x600 client area.
				ClientSize = new Size((int) (double) size[0], (int) (double) size[1]);
				
				
				this.MaximumSize = ClientSize;

				
			}
					
			
			if(table.ContainsKey("icon"))
			{
				
				
				string iconPath =  ParseConfig.AddOsPath( (string) table["icon"] );
				
				try
				{
					// If the icon cannot be loaded, the failure is only logged and the form keeps
					// its default icon.
					Icon = System.Drawing.Icon.ExtractAssociatedIcon( iconPath );
				}
				catch (Exception)
				{
					Console.WriteLine("Cannot open " + iconPath);				
				}
			}
			
			
			if(table.ContainsKey("dlc_exe"))
			{
				dlc_mod_exe = ParseConfig.AddOsPath( (string) table["dlc_exe"] );
			}
			
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LauncherForm";
			
			ParseConfig.SetText(table, this);
			
       }
		
#region AddObject

		private void AddButton(Hashtable ButtonConfig)
		{
			
			Button newButton = new Button();
			
			ParseConfig.SetSize(ButtonConfig, newButton);
			ParseConfig.SetPosition(ButtonConfig, newButton);
			ParseConfig.SetText(ButtonConfig, newButton);
			ParseConfig.SetRGB(ButtonConfig, newButton);
			ParseConfig.SetBackground(ButtonConfig, newButton);
	
			// The name and tab order come from the current control count, so they depend on the
			// order of entries in "objects".
			newButton.Name = "button_" + this.Controls.Count;
			newButton.TabIndex = this.Controls.Count;
			newButton.UseVisualStyleBackColor = true;			
			newButton.Click += new EventHandler(ButtonFunction);
			
			
			Hashtable Function = (Hashtable) ButtonConfig["function"];
			// This is added even when it is null, so that buttonFunctions[i] always belongs to
			// buttons[i].
			buttonFunctions.Add(Function);
			
			// Offline, link buttons are disabled because they would navigate to remote pages.
			if (!HasInternetConnection && Function != null && (string) Function["type"] == "link")
			{
				newButton.Enabled = false;
			}
			
			
			buttons.Add(newButton);		
			
			Controls.Add(newButton);
		}
		
		private void AddBrowser(Hashtable BrowserConfig)
		{
			
			try
			{
				webBrowser = new WebBrowser();
				
				ParseConfig.SetSize(BrowserConfig, webBrowser);
				ParseConfig.SetPosition(BrowserConfig, webBrowser);			
				if(BrowserConfig.ContainsKey("url"))
					startUrl = (string) BrowserConfig["url"];
				if(BrowserConfig.ContainsKey("offlineUrl"))
					offlineUrl = (string) BrowserConfig["offlineUrl"];
				
				webBrowser.Dock = DockStyle.Top;
				webBrowser.IsWebBrowserContextMenuEnabled = false;
				webBrowser.MinimumSize = new Size(20, 20);
				webBrowser.Name = "webBrowser";
				
				if(BrowserConfig.ContainsKey("scroll") && (bool)BrowserConfig["scroll"])
					webBrowser.ScrollBarsEnabled = true;
				else
					webBrowser.ScrollBarsEnabled = false;
				
				webBrowser.TabIndex = Controls.Count;
				
				Controls.Add(webBrowser);
				
				
				if(HasInternetConnection)
				{
					webBrowser.Navigate(startUrl);	
				}
				else
				{
					webBrowser.Navigate("file:///" + Directory.GetCurrentDirectory() + "/"  + offlineUrl);
				}
				
			}
			catch
			{
				// Any failure during setup falls back to the offline page. If that also fails,
				// webBrowser is set to null, which makes link buttons start a process instead.
				try
				{
					webBrowser.Navigate("file:///" + Directory.GetCurrentDirectory() + "/"  + offlineUrl);
				}
				catch
				{
					webBrowser.Dispose();
					webBrowser = null;
				}
			}
		}
		
		private void AddLabel(Hashtable LabelConfig)
		{
			Label newLabel = new Label();
			newLabel.AutoSize = true;
			newLabel.BackColor = Color.Transparent;
			
			ParseConfig.SetPosition(LabelConfig, newLabel);
	
			newLabel.Name = "label_" + this.Controls.Count;
			newLabel.TabIndex = this.Controls.Count;
			
			ParseConfig.SetText(LabelConfig, newLabel);
			ParseConfig.SetRGB(LabelConfig, newLabel);
			
			Controls.Add(newLabel);
		}	       
		
		private void CheckForDLCMod()
		{
			if(!bHasCheckedForDLCMod && File.Exists(dlc_mod_exe))
			{
								
				Process process = new Process();
				
				
				process.StartInfo.FileName = dlc_mod_exe;
				process.StartInfo.Arguments = "-dlcmod";
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				
				// The whole output is read before WaitForExit so that the child cannot block on a
				// full output pipe.
				DLCModString = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				process.StandardOutput.Close();
				process.Close();
				
				bHasCheckedForDLCMod = true;
				
			}
		}
		
		private void AddDLC(Hashtable DlcConfig)
		{				
			
			CheckedListBox newList = new CheckedListBox();
			
				
			ParseConfig.SetPosition(DlcConfig, newList);
			ParseConfig.SetSize(DlcConfig, newList);
		
	
			newList.Name = "dlc_" + this.Controls.Count;
			
			CheckForDLCMod();
			
			if(DLCModString.Length > 0)
			{
				// The output is in sections: a "DLC:" or "Mod:" line switches the section, and a
				// "*" line marks the next entry as checked. Entries have the form "display|id".
				// For example, "DLC:", "*", "Pack|p1" gives a checked item "Pack", and "p1" is
				// added to DLC_List.
				string[] lines = DLCModString.Split('\n');
				
				bool bIsReadingDlc = false;
				bool bNextHasStar = false;
				string[] split;
				
				foreach(string line in lines)
				{
					
					if(line == "DLC:")
					{
						bIsReadingDlc = true;
						bNextHasStar = false;
					}
					else if (line == "Mod:")
					{
						bIsReadingDlc = false;
						bNextHasStar = false;
					}
					else if (line == "*")
					{
						bNextHasStar = true;
					}
					else if (bIsReadingDlc)
					{
						
						split = line.Split('|');
						// Lines that do not split into exactly two fields are skipped.
						if(split.Length == 2)
						{
							newList.Items.Add(split[0], bNextHasStar);
							bNextHasStar = false;
							DLC_List.Add(split[1]);
						}
					}
				}
			}
			
			newList.TabIndex = this.Controls.Count;
			
			Controls.Add(newList);
			
			this.dlcList = newList;
			
		}
		
		private void AddModArchive(Hashtable ModConfig)
		{				
			
			CheckedListBox newList = new CheckedListBox();
			
			ParseConfig.SetPosition(ModConfig, newList);
			ParseConfig.SetSize(ModConfig, newList);
	
			newList.Name = "mod_" + this.Controls.Count;
			
			CheckForDLCMod(); 
			
			if(DLCModString.Length > 0)
			{
				string[] lines = DLCModString.Split('\n');
				
				bool bIsReadingMod = false;
				bool bNextHasStar = false;
				string[] split;
				
				foreach(string line in lines)
				{
					
					// As in AddDLC, a section header drops a pending star.
					if(line == "DLC:")
					{
						bIsReadingMod = false;
						bNextHasStar = false;
					}
					else if (line == "Mod:")
					{
						bIsReadingMod = true;
						bNextHasStar = false;
					}
					else if (line == "*")
					{
						bNextHasStar = true;
					}
					else if (bIsReadingMod && line.Length > 0)
					{
						
						// This uses the same "display|id" parsing as AddDLC, but only inside the
						// "Mod:" section, so Mod_List stays aligned with this list's items.
						split = line.Split('|');
						if(split.Length == 2)
						{
							newList.Items.Add(split[0], bNextHasStar);
							bNextHasStar = false;
							Mod_List.Add(split[1]);
						}
						
					}
				}
			}
					
			
			newList.TabIndex = this.Controls.Count;
			
			Controls.Add(newList);
			
			this.modList = newList;
			
		}
		
		
		private void AddModComboBox(Hashtable BoxConfig)
		{				
			
			modComboBox = new ComboBox();
			
			modComboBox.BackColor = SystemColors.ActiveBorder;
			modComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
	
			// Item 0 stands for Mods[0] ("default"), and ButtonFunction adds no -mod argument for
			// it.
			modComboBox.Items.AddRange(new object[]
			                           {
			                           	"Default"
			                           });
			
			ParseConfig.SetPosition(BoxConfig, modComboBox);
			modComboBox.Name = "modComboBox";
			ParseConfig.SetSize(BoxConfig, modComboBox);
			modComboBox.TabIndex = this.Controls.Count;

			DirectoryInfo dir = new DirectoryInfo(ParseConfig.AddOsPath("mod"));
			FileInfo[] modFiles;
			
            try
            {
                // If the mod directory is missing, GetFiles throws and the catch below resets the
                // box.
                modFiles = dir.GetFiles(@"*.mod");

               Mods = new string[modFiles.Length + 1];
		       int i = 0;
					
				Mods[i++] = "default";
				
		       foreach (FileInfo current in modFiles)
		       {
		           FileStream fsMod = current.OpenRead();

		           try
		           {
		               if (fsMod.CanRead)
		               {
		                   byte[] bytes = new byte[fsMod.Length];
		                   fsMod.Read(bytes, 0, (int)fsMod.Length);
		                   string mod = Encoding.ASCII.GetString(bytes);

		                   // The mod's label is the first quoted string after the first "name";
		                   // for example, name = "Big Mod" gives "Big Mod". If there is no "name",
		                   // IndexOf is called with a start of -1, which throws, and the outer
		                   // catch resets the box.
		                   int indexName = mod.IndexOf("name");
		                   int startString = mod.IndexOf("\"", indexName);
		                   int endString = mod.IndexOf("\"", startString + 1);
		                   string modDesc = mod.Substring(startString + 1, endString - startString - 1);
					   
		                   // The ".mod" extension (4 characters) is removed; for example,
		                   // "big.mod" becomes "big", which is passed to -mod.
		                   Mods[i++] = current.Name.Substring(0,current.Name.Length-4);
		                   
		                   if (modDesc != "")
		                   {
		                       modComboBox.Items.Add(modDesc);
		                   }
		                   else
		                   {
		                       modComboBox.Items.Add(current.Name.Substring(0,
		                           current.Name.Length-4));
		                   }
		               }
		               else
		               {
		                   modComboBox.Items.Add(current.Name.Substring(0,
		                           current.Name.Length-4));
		               }
		           }
		           finally
		           {
		               fsMod.Close();
		           }
		       }
            }
            catch
            {
				Mods = new string[1];
				// The combo box keeps only "Default", the one item that Mods still has a slot for.
				modComboBox.Items.Clear();
				modComboBox.Items.Add("Default");
            }
			
       		// Default is selected, so a launch without a choice adds no -mod option.
       		modComboBox.SelectedIndex = 0;
       		
			Controls.Add(modComboBox);
		}
		
#endregion
			
		/// <summary>
		/// The whole UI is built between SuspendLayout and ResumeLayout. A config whose top level
		/// is not a JSON object adds no controls. Each object entry is checked for its keys in a
		/// fixed order and becomes one control. A comboBox is created only when its "function" is
		/// "mod".
		/// </summary>
		private void InitializeComponent(string Config)
		{
			SuspendLayout();
			
			buttons = new List<Button>();
			buttonFunctions = new List<Hashtable>();
			HasInternetConnection = true;
					
			object config = JSON.JSON.JsonDecode(Config);
			
			if(config is Hashtable)
			{				
				Hashtable configTable = (Hashtable) config; 
	
				
				InitForm(configTable);
				
				
				ArrayList objects = (ArrayList) configTable["objects"];
				
				for(int i = 0; i < objects.Count; i++)
				{
					Hashtable current = (Hashtable) objects[i];
					
					if(current.ContainsKey("button"))
					{
						Hashtable newButton = (Hashtable) current["button"];

						AddButton(newButton);

					}
					else if(current.ContainsKey("browser"))
					{
						Hashtable newBrowser = (Hashtable) current["browser"];						
						
						AddBrowser(newBrowser);
					}
					else if (current.ContainsKey("label"))
					{
						Hashtable newLabel = (Hashtable) current["label"];
						AddLabel(newLabel);
					}
					else if (current.ContainsKey("dlc"))
					{
					    Hashtable dlcConfig = (Hashtable)current["dlc"];
					    AddDLC(dlcConfig);
					   	
					}
					else if (current.ContainsKey("mod_archive"))
					{
						Hashtable ModConfig = (Hashtable) current["mod_archive"];
						AddModArchive(ModConfig);
					}
					else if (current.ContainsKey("comboBox"))
					{
						Hashtable newCombo = (Hashtable) current["comboBox"];
                        
                        
						
						if( newCombo.ContainsKey("function") && (string) newCombo["function"] == "mod")
						{
							AddModComboBox(newCombo);
						}
					}

				}
			
				Console.WriteLine(objects);
			}
				
				
		
			Load += new EventHandler(LauncherFormLoad);
			
			ResumeLayout(false);
			PerformLayout();
		}
		
		public LauncherForm(string[] Arguments)
		{
			// These are kept and appended to every launched program's arguments.
			_Arguments = Arguments;
			
			StreamReader reader = File.OpenText(ParseConfig.AddOsPath("launcher/launcher.cfg"));
			
			string Config = reader.ReadToEnd();
			reader.Close();
			
			
			InitializeComponent(Config);
		}
		
		void LauncherFormLoad(object sender, EventArgs e)
		{
					
		}
		
		void ButtonFunction(object sender, EventArgs e)
		{
			// The clicked button is found by reference, and its index is used to pick its function
			// table.
			int i;
			for(i = 0; i < buttons.Count; i++)
			{
				if(buttons[i] == sender)
					break;
			}
		
			if(buttonFunctions[i] != null)
			{				
				Hashtable Function = buttonFunctions[i];				
				
				if((string) Function["type"] == "launch")
				{
					
					Process process = new Process();
					string args = "";
					
					#region OPTIONS
					
					// Mod options are added only when the function sets "mods" to true. For
					// example, with combo index 2 selected this adds " -mod " + Mods[2], and each
					// checked archive adds " -mod=" + its id.
					if(Function.ContainsKey("mods") && (bool) Function["mods"])
					{
						if(modComboBox != null && modComboBox.SelectedIndex != 0)
						{
									
							args += " -mod " + Mods[modComboBox.SelectedIndex];
						}
						
						if(modList != null)
						{	
							foreach(int nb in modList.CheckedIndices)
							{
								args += " -mod=" + Mod_List[nb];
							}
						}
					}			
					
					// DLC selection works by exclusion and does not depend on "mods". Each
					// unchecked item adds its id; for example, if "b" is unchecked, "
					// -exclude_dlc=b" is added.
					if(dlcList != null)
					{
						for(int dlci = 0; dlci < dlcList.Items.Count; dlci++)
						{
							if(!dlcList.CheckedIndices.Contains(dlci))
							{
								args += " -exclude_dlc=" + DLC_List[dlci];
							}
						}
					}
					
					#endregion
					
					// The launcher's own arguments come after the generated options, each with a
					// leading space.
					for(int arg = 0; arg < _Arguments.Length; arg++)
					{
						args += " ";
						args += _Arguments[arg];
					}
					
					process.StartInfo.FileName = ParseConfig.AddOsPath((string) Function["arg"]);
					
					// A non-empty args always starts with a space, because every piece added above
					// begins with one.
					if(args != "")
						process.StartInfo.Arguments = args;
					
					process.StartInfo.UseShellExecute = false;
					process.Start();
					
				}
				else if((string) Function["type"] == "link")
				{
					// External links, or any link when no browser exists, are started as a process
					// whose file name is "arg" passed through AddOsPath.
					if((Function.ContainsKey("external") && (bool) Function["external"])
					   || this.webBrowser == null)
					{
						Process process = new Process();
				
						process.StartInfo.FileName = ParseConfig.AddOsPath((string) Function["arg"]);
						
						process.Start();
					}
					else
					{
						// In-window navigation uses "arg" as given, without AddOsPath.
						webBrowser.Navigate((string) Function["arg"]);
					}
					
				}
				else if((string) Function["type"] == "settings")
				{
					
					// The settings form is built from the "arg" table of the function and shown
					// without blocking the launcher.
					SettingsForm SettingsFormular = new SettingsForm();
					
					SettingsFormular.InitializeComponent((Hashtable) Function["arg"]);
					
					SettingsFormular.Show();

				}
				
				
				
				// "post": "exit" is checked after every function type, so a launch, a link or a
				// settings form can also close the launcher.
				if(Function.ContainsKey("post") && (string) Function["post"] == "exit")
				{
					Application.Exit();
				}
				
			}
		}
	}
}

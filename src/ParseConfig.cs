/*
 * Each Set method looks up one optional key in a parsed config table and, when the key is present,
 * applies it to the given control; a missing key leaves the control as it was. Numbers arrive as
 * boxed doubles inside ArrayLists, so each is unboxed as double before the int cast. For example,
 * "position": [12, 34] becomes Location (12, 34).
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace launcher
{
	// Reads the keys of one control's config table and sets the control from them.
	static class ParseConfig
	{
		// Config paths are written with '/'.
		public static string AddOsPath(string path)
		{
			return path.Replace('/', Path.DirectorySeparatorChar);
		}
		
		public static void SetPosition(Hashtable table, Control control)
		{
			if(table.ContainsKey("position"))
			{
				ArrayList position = (ArrayList) table["position"];
				control.Location = new Point((int) (double) position[0], (int) (double) position[1]);
			}
		}
		
		public static void SetSize(Hashtable table, Control control)
		{
			if(table.ContainsKey("size"))
			{
				ArrayList size = (ArrayList) table["size"];
				control.Size = new Size((int) (double) size[0], (int) (double) size[1]);
			}
		}
		
		public static void SetText(Hashtable table, Control control)
		{
			if(table.ContainsKey("text"))
				control.Text = (string) table["text"];
		}
		
		public static void SetRGB(Hashtable table, Control control)
		{
			if(table.ContainsKey("rgb"))
			{
				ArrayList rgb = (ArrayList) table["rgb"];
				control.ForeColor = Color.FromArgb((int) (double) rgb[0], (int) (double) rgb[1], (int) (double) rgb[2]);
			}
		}
		
		public static void SetBackground(Hashtable table, Control control)
		{
			if(table.ContainsKey("background"))
			{
				string imagePath = AddOsPath((string) table["background"]);
				
				// An image that cannot be loaded is only reported on the console, and the control
				// keeps its previous background.
				try
				{
					control.BackgroundImage = Image.FromFile(imagePath);
				}
				catch (Exception)
				{
					Console.WriteLine("Cannot open " + imagePath);
				}
			}
		}
	}
}

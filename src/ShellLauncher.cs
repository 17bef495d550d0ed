/*
 * Builds drop-down menu entries that open paths with the operating system. AddMenuItems turns a
 * sorted map from label to path and tooltip into at most 32 clickable items. It adds a disabled
 * line counting the rest and, for more than one rule, an item that opens the paths of all shown
 * items. Every click ends in Open, which picks a launch method depending on whether a type named
 * in StringTable can be loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

internal sealed partial class ShellLauncher
{
	private static void Open(string path)
	{
		// When the type resolves, each table command is tried in turn with the quoted path. A
		// Win32Exception, such as the program not being found, moves on to the next command, and
		// the first one that starts ends the search. If none start, nothing happens.
		if (Type.GetType(StringTable.Get(-1748539267)) != null)
		{
			foreach (string text in new string[]
			{
				StringTable.Get(-1748553291),
				StringTable.Get(-1748553340),
				StringTable.Get(-1748553323),
				StringTable.Get(-1748553243),
				StringTable.Get(-1748553240)
			})
			{
				ProcessStartInfo processStartInfo = new ProcessStartInfo(text, ShellLauncher.QuoteArgument(path));
				processStartInfo.ErrorDialog = false;
				try
				{
					Process.Start(processStartInfo);
				}
				catch (Win32Exception)
				{
					continue;
				}
				return;
			}
			return;
		}
		// Otherwise a file goes straight to Process.Start, a directory goes to the last table
		// command, and anything else is passed to Process.Start unchanged.
		if (File.Exists(path))
		{
			Process.Start(path);
			return;
		}
		if (Directory.Exists(path))
		{
			Process.Start(StringTable.Get(-1748553240), ShellLauncher.QuoteArgument(path));
			return;
		}
		Process.Start(path);
	}

	/// <summary>
	/// Wraps the argument in double quotes and escapes inner quotes with a backslash, so a"b
	/// becomes "a\"b"; null comes back unchanged.
	/// </summary>
	private static string QuoteArgument(string argument)
	{
		if (argument == null)
		{
			return argument;
		}
		return "\"" + argument.Replace("\"", "\\\"") + "\"";
	}

	/// <summary>
	/// Pairs each path with a null tooltip, then builds the menu with tooltips off.
	/// </summary>
	private static void AddMenuItems(ToolStripMenuItem topItem, SortedDictionary<string, string> Rules)
	{
		SortedDictionary<string, Tuple<string, string>> sortedDictionary = new SortedDictionary<string, Tuple<string, string>>();
		foreach (KeyValuePair<string, string> keyValuePair in Rules)
		{
			sortedDictionary.Add(keyValuePair.Key, new Tuple<string, string>(keyValuePair.Value, null));
		}
		ShellLauncher.AddMenuItems(topItem, sortedDictionary, false);
	}

	private static void AddMenuItems(ToolStripMenuItem topItem, SortedDictionary<string, Tuple<string, string>> Rules, bool enableTooltips)
	{
		ShellLauncher.MenuState state = new ShellLauncher.MenuState();
		if (enableTooltips && topItem.GetCurrentParent() != null)
		{
			topItem.GetCurrentParent().ShowItemToolTips = enableTooltips;
		}
		state.labels = new List<string>();
		// Rules beyond the first 32 get no item; the first of them adds one disabled note with the
		// count of the rest. For example, 40 rules give 32 items and a note for 8.
		int num = 32;
		foreach (KeyValuePair<string, Tuple<string, string>> keyValuePair in Rules)
		{
			ShellLauncher.MenuEntry menuEntry = new ShellLauncher.MenuEntry();
			menuEntry.entry = keyValuePair;
			if (state.labels.Count < num)
			{
				ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(menuEntry.entry.Key, null, new EventHandler(menuEntry.OnClick));
				if (!string.IsNullOrEmpty(menuEntry.entry.Value.Item2))
				{
					toolStripMenuItem.ToolTipText = menuEntry.entry.Value.Item2;
				}
				topItem.DropDownItems.Add(toolStripMenuItem);
				// labels collects the path (Item1), not the display key, in menu order.
				state.labels.Add(menuEntry.entry.Value.Item1);
			}
			else if (topItem.DropDownItems.Count == state.labels.Count)
			{
				topItem.DropDownItems.Add(StringTable.Get(-1748553273) + (Rules.Count - num).ToString() + StringTable.Get(-1748553265)).Enabled = false;
			}
		}
		// The open-all handler reads state.labels when clicked, so it opens only the paths of the
		// items that were actually shown.
		if (Enumerable.Count<KeyValuePair<string, Tuple<string, string>>>(Rules) > 1)
		{
			topItem.DropDownItems.Add(new ToolStripSeparator());
			topItem.DropDownItems.Add(StringTable.Get(-1748553250), null, new EventHandler(state.OpenAll));
		}
	}

	private sealed partial class MenuState
	{
		public List<string> labels;

		internal void OpenAll(object sender, EventArgs e)
		{
			foreach (string label in labels)
			{
				ShellLauncher.Open(label);
			}
		}
	}

	private sealed partial class MenuEntry
	{
		/// <summary>
		/// Each rule gets its own instance, so each click handler opens its own path.
		/// </summary>
		public KeyValuePair<string, Tuple<string, string>> entry;

		internal void OnClick(object sender, EventArgs e)
		{
			ShellLauncher.Open(entry.Value.Item1);
		}
	}
}

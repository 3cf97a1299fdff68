/*
 * Stand-in for the maker's status bar (BelneVel.KRCStatusBar): panel contents made by a provider
 * from a name, and a status bar that shows the contents' texts, refreshing them on a timer.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace BelneVel.KRCStatusBar
{
	public abstract class PanelContents : IDisposable
	{
		public string Text = string.Empty;

		public abstract void Refresh();

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public interface IPanelContentsProvider
	{
		PanelContents GetPanelContents(string contentsName, NameValueCollection parameter);
	}

	public class StatusBar : FlowLayoutPanel
	{
		private Hashtable panels = new Hashtable();
		private Timer timer = new Timer();

		public StatusBar()
		{
			Height = 24;
			timer.Interval = 500;
			timer.Tick += delegate { RefreshPanels(); };
			timer.Start();
		}

		/// <summary>Asks the provider for the contents by name; a name without contents adds no panel.</summary>
		public void AddPanel(IPanelContentsProvider provider, string contentsName, NameValueCollection parameter)
		{
			PanelContents contents = provider.GetPanelContents(contentsName, parameter);
			if (contents == null) return;
			Label panel = new Label();
			panel.Name = contentsName;
			panel.AutoSize = true;
			panels[panel] = contents;
			Controls.Add(panel);
		}

		public void RefreshPanels()
		{
			foreach (DictionaryEntry panel in panels)
			{
				((PanelContents)panel.Value).Refresh();
				((Label)panel.Key).Text = ((PanelContents)panel.Value).Text;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				timer.Dispose();
				foreach (PanelContents contents in panels.Values) contents.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}

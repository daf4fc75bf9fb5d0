/*
 * Extension methods that create a menu entry with the given text, optional image and click
 * handler, attach it to a MenuStrip, a ToolStripMenuItem or a MainMenu or MenuItem, and return it
 * so nested menus are built by chaining.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public static class MenuExtension {
	//拡張メソッド (Extended Method)

	public static ToolStripMenuItem addItem(this MenuStrip par,string str){
		ToolStripMenuItem item=new ToolStripMenuItem(str);
		par.Items.Add(item);
		return item;
	}

	public static ToolStripMenuItem addItem(this MenuStrip par,string str,EventHandler handler){
		ToolStripMenuItem item=new ToolStripMenuItem(str, null, handler);
		par.Items.Add(item);
		return item;
	}

	public static ToolStripMenuItem addItem(this ToolStripMenuItem par,string str,Image img,EventHandler handler){
		ToolStripMenuItem item=new ToolStripMenuItem(str, img, handler);
		par.DropDownItems.Add(item);
		return item;
	}

	public static ToolStripMenuItem addItem(this ToolStripMenuItem par,string str,EventHandler handler){
		ToolStripMenuItem item=new ToolStripMenuItem(str, null, handler);
		par.DropDownItems.Add(item);
		return item;
	}

	public static ToolStripMenuItem addItem(this ToolStripMenuItem par,string str){
		ToolStripMenuItem item=new ToolStripMenuItem(str);
		par.DropDownItems.Add(item);
		return item;
	}

	/// <summary>
	/// Returns nothing, so adding a separator ends a chain.
	/// </summary>
	public static void addItem(this ToolStripMenuItem par,ToolStripSeparator sepa){
		par.DropDownItems.Add(sepa);
	}

	/// <summary>
	/// Searches only direct drop-down children, skipping separators and other non-menu items, and
	/// returns the first exact text match or null.
	/// </summary>
	public static ToolStripMenuItem getItem(this ToolStripMenuItem par,string str){
		foreach(var a in par.DropDownItems){
			if(a is ToolStripMenuItem && ((ToolStripMenuItem)a).Text==str)
				return (ToolStripMenuItem)a;
		}
		return null;
	}

	public static MenuItem addItem(this MainMenu main,string str){
		MenuItem item=new MenuItem(str);
		main.MenuItems.Add(item);
		return item;
	}

	public static MenuItem addItem(this MenuItem par,string str){
		MenuItem item=new MenuItem(str);
		par.MenuItems.Add(item);
		return item;
	}

	public static MenuItem addItem(this MenuItem par,string str,EventHandler handler){
		MenuItem item=new MenuItem(str,handler);
		par.MenuItems.Add(item);
		return item;
	}
}

public static class GraphicExtension {
	/// <summary>
	/// Wraps Graphics.FromImage, so drawing on the result draws onto the image.
	/// </summary>
	public static Graphics getGraphics(this Image img){
		return Graphics.FromImage(img);
	}
}

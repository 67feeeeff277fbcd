/*
 * Turns a dialog event into a type and a list of comma-separated, unescaped fields. It then checks
 * the I18n table to tell whether the dialog offers answers, follow-up dialogs or a menu action.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

namespace JALVIVIK.DirtyRace
{
	public class Dialog
	{
		public DialogType type;
		public string[] data;

		public Dialog(String t, String d)
		{
			try {
			// If conversion throws, type keeps its default value, DialogType.Dialog.
			this.type = t.ToEnum<DialogType>();
			}
			catch{}

			if (d != null) {
				this.data = d.Split (new char[]{ ',' });
			} else {
				this.data = new string[0];
			}

			// With null d the data array is empty, so this loop does nothing.
			for (int i = 0; i < data.Length; i++) {
				data[i] = I18nExtension.unescape (data[i]);
			}

		}

		public string typeKey
		{
			get{ return type.ToString ().ToLower ();}
		}


		public bool hasAnswer
		{
			get {
				// Field 1 is the dialog id, so type Dialog with data "speaker,intro" checks the
				// key "dialog.intro.action_text1". A Mission counts as answerable once it has
				// fields beyond speaker and message.
				if (type == DialogType.DialogNoTranslate || this.data.Length < 2) {
					return false;
				}
				else if(type == DialogType.Mission){
					return this.data.Length > 2;
				}
				else {
					return I18n.Instance.ContainsKey (string.Format ("{0}.{1}.action_text1", typeKey, data [1]));
				}
			}
		}
		
		public bool hasDialog
		{
			get {
				if (type == DialogType.DialogNoTranslate || this.data.Length < 2) {
					return false;
				}
				return I18n.Instance.ContainsKey (string.Format ("{0}.{1}.action_dialog1",typeKey, data [1]));
			}
		}

		public bool hasMenuAction
		{
			get {
				if (type == DialogType.DialogNoTranslate || this.data.Length < 2) {
					return false;
				}
				return I18n.Instance.ContainsKey (string.Format ("{0}.{1}.action_menu",typeKey, data [1]));
			}
		}

		public bool IsEqual(Dialog otherDialog)
		{
			if(this.type != otherDialog.type)return false;

			// Two dialogs are equal when their types match and their fields match element by
			// element, in order.
			return this.data.SequenceEqual(otherDialog.data);
		}

		public enum DialogType{	Dialog,DialogNoTranslate,Job,Mission}

	}
}

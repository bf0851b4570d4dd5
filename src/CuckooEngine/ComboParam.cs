/*
 * Defines a boolean check parameter and a combo parameter that picks one string from a list; each
 * constructor sets name, type tag and visibility, then starts the value at the default.
 */
using System;
namespace CuckooEngine {
	public class CheckParam:ParamBase {
		public bool value;
		public bool defaultValue;
		public CheckParam (string name, bool visible, bool def) {
			this.name = name;
			this.type = Type.CHECK;
			this.visible = visible;
			this.value = def;
			this.defaultValue = def;
		}
	}
	public class ComboParam:ParamBase {
		public string[] allowedValues;
		public string value;
		public string defaultValue;
		public ComboParam(string name, bool visible, string[] allowed, string def) {
			this.name = name;
			type = Type.COMBO;
			this.visible = visible;
			// The caller's array is stored by reference, so later edits to it show here.
			this.allowedValues = allowed;
			this.value = def;
			this.defaultValue = def;
		}
	}
}

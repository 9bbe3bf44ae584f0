/*
 * Holds a file reference as a property value, compares two references by full path and converts to
 * and from text as that path.
 */
using System;
using System.IO;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyFile : ValueProperty<FileInfo>
	{
		public ValuePropertyFile()
		{
		}

		public ValuePropertyFile(string name, string hint, FileInfo value, bool visible, bool enabled, bool selected, string customizedControlType)
		{
			// These constructors pass no change handler to Init.
			Init(name, hint, value, visible, enabled, selected, customizedControlType, null);
		}

		public ValuePropertyFile(string id, string name, string hint, FileInfo value, bool visible, bool enabled, bool selected, string customizedControlType)
		{
			ID = id;
			Init(name, hint, value, visible, enabled, selected, customizedControlType, null);
		}

		protected override bool Equal(FileInfo value1, FileInfo value2)
		{
			// Files match only when both are non-null and share the same full path; two null
			// values count as different.
			if (value1 != null && value2 != null && value1.FullName == value2.FullName)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The full path is written as text, so reading it back gives the same file.
		/// </summary>
		public override string ValueToText()
		{
			return Value.FullName;
		}

		public override void TextToValue(string text)
		{
			Value = new FileInfo(text);
		}
	}
}

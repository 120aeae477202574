/*
 * Pairs a registry value name and kind with a value parsed from text by that kind: DWord and QWord
 * become Int32 and Int64, both string kinds stay text, and binary, multi-string or unknown kinds
 * throw.
 */
using Microsoft.Win32;
using System;

namespace AlbeRix
{
	internal class TCPIPRegistry
	{
		public string Name { get; }
		public object Value { get; }
		public RegistryValueKind Type { get; }

		public TCPIPRegistry(string Name, string Value, RegistryValueKind Type)
		{
			this.Name = Name;
			this.Type = Type;

			switch (Type)
			{
				case RegistryValueKind.DWord:
					// Throws on non-numeric text; "4294967295" overflows Int32.
					this.Value = Int32.Parse(Value);
					break;
				case RegistryValueKind.QWord:
					this.Value = Int64.Parse(Value);
					break;
				case RegistryValueKind.Binary:
					throw new NotSupportedException("REG_BINARY not supported");
				case RegistryValueKind.ExpandString:
					this.Value = Value;
					break;
				case RegistryValueKind.MultiString:
					throw new NotSupportedException("REG_MULTI_SZ not supported");
				case RegistryValueKind.String:
					this.Value = Value;
					break;
				case RegistryValueKind.Unknown:
					throw new NotSupportedException("Unknown registry type");
				// Other kinds, such as None, leave Value null.
				default:
					break;
			}
		}
	}
}

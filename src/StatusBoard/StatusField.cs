/*
 * Holds one status board entry: description, string value, optional option texts and a type that
 * decides how the value is shown and reset. Instances go to and from byte arrays through a generic
 * serializer. GetValue turns a stored true/false string into option text for two-option
 * checkboxes, and ResetValue restores a per-type default while stamping LastUpdated.
 */
namespace StatusBoard
{
	using System;

	using Support.IO;

	[Serializable]
	public class StatusField
	{
		public int Id { get; set; }
		public string Description { get; set; }
		public string Value { get; set; }
		public string[] Options { get; set; }
		public FieldType Type { get; set; }
		public DateTime LastUpdated { get; set; }

		public StatusField(
			Int32 nId,
			string sDescription,
			string sValue,
			string[] arrayOptions,
			FieldType eType)
		{
			Id = nId;
			Description = sDescription;
			Value = sValue;
			Options = arrayOptions;
			Type = eType;
		}

		/// <summary>
		/// Only Type is set; Value, Options and Description stay null.
		/// </summary>
		public StatusField() 
		{
			Type = FieldType.CheckBox;
		}

		public byte[] GetSerializedArray()
		{
			return SerializationUtils.GenericSerialize<StatusField>(this);
		}

		public static StatusField Deserialize(byte[] arrayData)
		{
			return SerializationUtils.GenericDeserialize<StatusField>(arrayData);
		}

		public string GetValue()
		{
			// For CheckBoxes with "TrueText:FalseText" options converts a 
			// true/false Value into the TrueText/FalseText, otherwise
			// returns the actual Value.
			if ((FieldType.CheckBox == Type) && (null != Options) && (2 == Options.Length))
			{
				bool bValue;
				if (true == Boolean.TryParse(Value, out bValue))
				{
					// Example: Options {"Up","Down"} with Value "False" gives "Down"; a Value
					// already holding "Down" fails TryParse and comes back unchanged.
					return (false == bValue) ? Options[1] : Options[0];
				}
			}

			return Value;
		}

		public void ResetValue()
		{
			LastUpdated = DateTime.Now;

			switch (Type)
			{
				case FieldType.CheckBox:
					// Options[1] is the unchecked text, so a reset checkbox shows unchecked; with no
					// options it falls back to the literal false string.
					if (null != Options && 1 < Options.Length)
					{
						Value = Options[1];
					}
					else
					{
						Value = bool.FalseString;
					}
					break;

				case FieldType.PullDownList:
					if (null != Options && 0 < Options.Length)
					{
						Value = Options[0];
					}
					else
					{
						Value = string.Empty;
					}
					break;

				case FieldType.ComboBox:
				case FieldType.TextBox:
					Value = string.Empty;
					break;
			}
		}

		public StatusField DeepCopy()
		{
			// The copy gets the same Options array instance, so changing an element of it shows in
			// both objects.
			return new StatusField(Id, Description, Value, Options, Type) { LastUpdated = LastUpdated };
		}
	}
}

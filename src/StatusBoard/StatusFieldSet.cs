using System;
using System.Collections.Generic;

using Support.IO;

namespace StatusBoard
{
	/// <summary>
	/// The ordered fields of a board. Response threads change it at the same time, so every
	/// change locks.
	/// </summary>
	[Serializable]
	public class StatusFieldSet
	{
		[NonSerialized]
		protected object m_zLock = new object();

		public List<StatusField> Fields { get; set; }

		public StatusFieldSet()
		{
			Fields = new List<StatusField>();
		}

		public static StatusFieldSet Deserialize(byte[] arrayData)
		{
			return SerializationUtils.GenericDeserialize<StatusFieldSet>(arrayData);
		}

		/// <summary>
		/// Puts the field in the place of the one with the same Id.
		/// </summary>
		/// <returns>false if no field has that Id</returns>
		public bool EditStatusItem(StatusField zField)
		{
			lock(m_zLock)
			{
				int nIndex = Fields.FindIndex(zExisting => zExisting.Id == zField.Id);
				if(-1 == nIndex)
				{
					return(false);
				}
				zField.LastUpdated = DateTime.UtcNow;
				Fields[nIndex] = zField;
				return(true);
			}
		}

		public void MoveStatusItemDown(int nId)
		{
			lock(m_zLock)
			{
				int nIndex = Fields.FindIndex(zExisting => zExisting.Id == nId);
				if(-1 != nIndex && nIndex < Fields.Count - 1)
				{
					StatusField zField = Fields[nIndex];
					Fields[nIndex] = Fields[nIndex + 1];
					Fields[nIndex + 1] = zField;
				}
			}
		}

		public void RemoveStatusItems(int[] arrayIds)
		{
			lock(m_zLock)
			{
				Fields.RemoveAll(zField => -1 != Array.IndexOf(arrayIds, zField.Id));
			}
		}
	}
}

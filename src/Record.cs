/*
 * Save record for one slot, stored as JSON at Consts.RecordPath formatted with Id. A new record
 * has ten stage entries with index 2 Available and LastTry "2". Load returns null when the file is
 * missing or unreadable, and Current holds the record in use.
 */
using System.Collections.Generic;

namespace Together
{
	[System.Serializable]
	internal sealed class Record
	{
		internal static Record Current { get; set; }

		internal static Record Load(int id) => Helper.ReadSave<Record>(string.Format(Consts.RecordPath, id));

		public Record()
		{
			// The other entries hold the enum's default value.
			Stages = new StageState[10];
			Stages[2] = StageState.Available;
			LastTry = "2";
			this.ConversationCount = new Dictionary<string, int>();
		}

		public int Id { get; set; }

		public StageState[] Stages { get; set; }

		public string LastTry { get; set; }

		public Dictionary<string, int> ConversationCount { get; set; }

		public bool HasThermos { get; set; }

		public bool WaterPoured { get; set; }

		public bool Save() => Helper.WriteSave(string.Format(Consts.RecordPath, Id), this);
	}
}

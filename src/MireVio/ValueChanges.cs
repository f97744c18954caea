/*
 * Records locally predicted values by sequence number and reconciles them when an authoritative
 * value for a sequence number arrives. Init resets the history, Mark appends entries in increasing
 * sequence order, and Ack trims old entries. Ack then shifts the current value, and every entry
 * from the acknowledged number on, by the difference between the stored value and the acknowledged
 * one. Value holds the current value, and Mark does not touch it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace MireVio
{
	public class ValueChanges<T>
	{
		public struct Entry
		{
			public int SeqNr;
			public T Value;

			public Entry(int seqNr, T value)
			{
				this.SeqNr = seqNr;
				this.Value = value;
			}

			public override string ToString()
			{
				return string.Format("{0},{1}", SeqNr, Value);
			}
		}

		/// <summary>
		/// Entries stay in strictly increasing SeqNr order, because Mark ignores any number not
		/// above the last one.
		/// </summary>
		private UKList<Entry> points = new UKList<Entry>();

		private IValueOperations<T> valueOperations;
		private T recentValue;
		/// <summary>
		/// Highest acknowledged number so far; an ack at or below it only trims entries.
		/// </summary>
		private int lastAckSeqNr;
		public bool IsLogging;

		public int Count
		{
			get { return points.Count; }
		}

		public T Value
		{
			get { return recentValue; }
			set { recentValue = value; }
		}

		public ValueChanges(IValueOperations<T> valueChanger)
		{
			this.valueOperations = valueChanger;
		}

		public void Init(int seqNr, T value)
		{
			if (IsLogging)
			{
				Debug.Log(string.Format("init seqNr {0} value {1}", seqNr, value));
			}
			points.Clear();
			points.Add(new Entry(seqNr, value));
			recentValue = value;
			lastAckSeqNr = seqNr;
		}

		public void Mark(int seqNr, T value)
		{
			if (IsLogging)
			{
				Debug.Log(string.Format("mark sq {0} val {1}", seqNr, value));
			}
			if (points.Count == 0)
			{
				points.Add(new Entry(seqNr, value));
			}
			else
			{
				int lastSeqNr = points[points.Count - 1].SeqNr;
				if (seqNr <= lastSeqNr)
				{
					if (IsLogging)
					{
						Debug.LogWarning("ignoring value because it is from the past");
					}
				}
				else
				{
					points.Add(new Entry(seqNr, value));
				}
			}
		}

		public T FindValueAt(int seqNr, out bool found)
		{
			for (int i = 0; i < points.Count; ++i)
			{
				if (points[i].SeqNr == seqNr)
				{
					found = true;
					return points[i].Value;
				}
			}

			found = false;
			return default(T);
		}

		public void Ack(int seqNr, T value)
		{
			if (IsLogging)
			{
				Debug.Log(string.Format("ack seqNr {0} value {1}", seqNr, value));
			}
			// Counts the leading entries older than the ack and removes all but the newest two of
			// them. For example, entries 1 to 5 with an ack of 5 leave entries 3, 4 and 5.
			int removeCount = 0;
			for (int i = 0; i < points.Count; ++i)
			{
				var e = points[i].SeqNr;
				if (e < seqNr)
				{
					++removeCount;
				}
				else
				{
					break;
				}
			}
			if (removeCount > 2)
			{
				points.RemoveManyAt(0, removeCount - 2);
			}
			if (seqNr <= lastAckSeqNr)
			{
				return;
			}
			lastAckSeqNr = seqNr;
			bool found = false;
			var value2 = FindValueAt(seqNr, out found);
			if (found)
			{
				// Example: entries 6=12 and 7=14 with recent value 14, then Ack(6, 13), give a
				// change of 1, so entry 6 becomes 13 and both entry 7 and the recent value become
				// 15. For bool or string the change is the acked value itself and never counts as
				// zero, so all of these are replaced by it.
				var change = valueOperations.GetChangeFromAToB(value2, value);
				if (!valueOperations.IsZero(change))
				{
					if (IsLogging)
					{
						Debug.Log(string.Format("ack sq {0} val {1} diff {2} rval {3} recent {4}", seqNr, value2, change, value, recentValue));
					}
					recentValue = valueOperations.Change(recentValue, change);
					for (int i = 0; i < points.Count; ++i)
					{
						var e = points[i];
						if (e.SeqNr >= seqNr)
						{
							if (IsLogging)
							{
								Debug.Log(string.Format("ack sq {0} patch val {1} seq {2}", seqNr, e.SeqNr, e.Value));
							}
							e.Value = valueOperations.Change(e.Value, change);
							points[i] = e;
						}
					}
					if (IsLogging)
					{
						Debug.Log(string.Format("ack sq {0} val {1} diff {2} done recent {3}", seqNr, value2, change, recentValue));
					}
				}
			}
			else
			{
				// An ack for a number that was never marked still advances lastAckSeqNr but
				// changes no value.
				if (IsLogging)
				{
					Debug.Log(string.Format("ack sq {0} missing", seqNr));
				}
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append("ValueChanges[");
			for (int i = 0; i < points.Count; ++i)
			{
				sb.Append(points[i]);
				sb.Append(" ");
			}
			sb.Append("val=");
			sb.Append(Value);
			sb.Append("]");
			return sb.ToString();
		}

		public IEnumerable<Entry> Enum()
		{
			for (int i = 0; i < points.Count; ++i)
			{
				yield return points[i];
			}
		}

		public IEnumerable<T> EnumValues()
		{
			for (int i = 0; i < points.Count; ++i)
			{
				yield return points[i].Value;
			}
		}
	}
}

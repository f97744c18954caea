using System.Collections.Generic;

namespace MireVio
{
	/// <summary>
	/// A locally predicted value: the client marks its prediction under a sequence number and the
	/// server's acknowledgement of that number corrects the current value by the difference.
	/// </summary>
	public interface ILocalValue<T>
	{
		/// <summary>
		/// The current predicted value.
		/// </summary>
		T Value { get; set; }

		bool IsLogging { get; set; }

		/// <summary>
		/// Discards all history and starts at val, with seqNr counted as acknowledged.
		/// </summary>
		void Init(int seqNr, T val);

		/// <summary>
		/// Records value as the prediction for seqNr.
		/// </summary>
		void Mark(int seqNr, T value);

		/// <summary>
		/// Applies the server's value for seqNr.
		/// </summary>
		void Ack(int seqNr, T val);

		/// <summary>
		/// The recorded predictions, oldest first.
		/// </summary>
		IEnumerable<ValueChanges<T>.Entry> Enum();
	}
}

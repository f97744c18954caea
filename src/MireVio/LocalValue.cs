/*
 * Exposes a typed value whose reads, writes, logging flag, sequence-numbered Init, Mark and Ack
 * calls and entry enumeration are all forwarded to one ValueChanges<T> built from the supplied
 * operations object. The subclasses at the end fix T to a primitive or Unity type and pass the
 * matching ValueOperationsCommon instance, so they can be created without arguments.
 */
using UnityEngine;

namespace MireVio {

	public class LocalValue<T>: ILocalValue<T> {

		public LocalValue(IValueOperations<T> valueChanger) {
			this.valueChanges = new ValueChanges<T>(valueChanger);
		}
		
		/// <summary>
		/// Assigned once in the constructor and never replaced, so every member forwards to the
		/// same instance.
		/// </summary>
		ValueChanges<T> valueChanges;

		public T Value {
			get {
				return valueChanges.Value;
			}
			set {
				valueChanges.Value = value;
			}
		}

		public bool IsLogging {
			get {
				return valueChanges.IsLogging;
			}
			set {
				valueChanges.IsLogging = value;
			}
		}

		public void Init(int seqNr, T val) {
			valueChanges.Init(seqNr, val);
		}
		
		public void Mark(int seqNr, T value) {
			valueChanges.Mark(seqNr, value);
		}
		
		public void Ack(int seqNr, T val) {
			valueChanges.Ack(seqNr, val);
		}
		
		/// <summary>
		/// Passes through the wrapped instance's entries; this class adds no filtering of its own.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ValueChanges<T>.Entry> Enum() {
			return valueChanges.Enum();
		}
		
		public override string ToString () {
			return string.Format ("LocalValue[{0}]", valueChanges);
		}

}

/// <summary>
/// Each of these parameterless subclasses only binds its type to the matching shared operations
/// object.
/// </summary>
public class LocalValueInt: LocalValue<int> { public LocalValueInt() : base(ValueOperationsCommon.Int) {} }

public class LocalValueBool: LocalValue<bool> { public LocalValueBool() : base(ValueOperationsCommon.Bool) {} }

public class LocalValueString: LocalValue<string> { public LocalValueString() : base(ValueOperationsCommon.String) {} }

public class LocalValueFloat: LocalValue<float> { public LocalValueFloat() : base(ValueOperationsCommon.Float) {} }

public class LocalValueVector3: LocalValue<Vector3> { public LocalValueVector3() : base(ValueOperationsCommon.Vector3) {} }

public class LocalValueVector2: LocalValue<Vector2> { public LocalValueVector2() : base(ValueOperationsCommon.Vector2) {} }

public class LocalValueQuaternion: LocalValue<Quaternion> { public LocalValueQuaternion() : base(ValueOperationsCommon.Quaternion) {} }

}

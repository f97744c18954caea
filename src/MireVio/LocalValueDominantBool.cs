/*
 * Merges a local and a remote boolean so that the dominant value wins whenever either side holds
 * it.
 */
namespace MireVio {
	
	public class LocalValueDominantBool {
		public bool LocalValue;
		public bool RemoteValue;
		private bool dominantValue;
		
		public LocalValueDominantBool(bool dominantValue, bool initialValue) {
			this.dominantValue = dominantValue;
			this.LocalValue = initialValue;
			this.RemoteValue = initialValue;
		}

		public bool Value {
			get {
				// Example with dominantValue true: local false and remote true gives true; only
				// both false gives false.
				if (LocalValue == dominantValue || RemoteValue == dominantValue) {
					return dominantValue;
				} else {
					return !dominantValue;
				}
			}
		}
		
		public bool BothValues {
			set {
				LocalValue = value;
				RemoteValue = value;
			}
		}
	}
}

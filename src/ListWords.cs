/*
 * Scans text, scene and prefab files under each root for string literals and writes the phrases
 * that survive filtering to OutputFile as gettext PO entries. Start runs as a coroutine that
 * yields after each file it reads, spreading the scan over frames. Kept phrases are trimmed,
 * lowercased and gathered in the phrases set, which drops duplicates before the sorted output is
 * written. The static helpers count letters and flag code-like strings for that filter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ListWords : MonoBehaviour {

	HashSet<string> phrases = new HashSet<string>();

	public List<string> Roots;
	public string OutputFile;

	/// <summary>
	/// Counts each ASCII letter case-insensitively into slots 0 to 25 and ignores digits,
	/// punctuation and other characters, so "Ab-a" gives a=2 and b=1.
	/// </summary>
	public static int[] CountAZ( string text ) {
		int[] letters = new int[ 26 ];
		string low = text.ToLower();
		for( int i = 0; i < low.Length; i++ ) {
			int c = low[ i ];
			if( c >= 'a' && c <= 'z' ) {
				letters[ c - 'a' ]++;
			}
		}
		return letters;
	}

	public static float[] CountAZFreq( string text ) {
		int[] letters = CountAZ( text );
		var freq = new float[ 26 ];
		for( int i = 0; i < freq.Length; i++ ) {
			// Divides by the whole string length, not by the letter count, so "ab1" gives a and b
			// 1/3 each; an empty string leaves every slot at zero.
			if( text.Length > 0 ) {
				freq[ i ] = letters[ i ] / (float)( text.Length );
			}
		}
		return freq;
	}

	public string FreqSortedLetters( string text ) {
		var sb = new System.Text.StringBuilder() ;
		// Pairs each letter index with its frequency and sorts descending; the sort is stable, so
		// ties stay alphabetical and "banana" yields "anb".
		foreach( var t in CountAZFreq( text ).Select( ( f, idx ) => new UKTuple<int, float>( idx, f ) ).OrderByDescending( it => it.b ) ) {
			if( t.b > 0 ) {
				sb.Append( (char)( (int)'a' + t.a ) );
			}
		}
		return sb.ToString();
	}

	public int CountAZTotal( string text ) {
		int total = 0;
		string low = text.ToLower();
		for( int i = 0; i < low.Length; i++ ) {
			int c = low[ i ];
			if( c >= 'a' && c <= 'z' ) {
				total++;
			}
		}
		return total;
	}

	public int CountAZDistinct( string text ) {
		return CountAZ( text ).Count( it => it > 0 );
	}

	public void Start2() {
		Debug.Log( "lala" );
	}

	public static bool IsCode( string text ) {
		// A string counts as code if it equals its uppercase form (this includes strings with no
		// letters), holds a lowercase-then-uppercase pair, starts with a word joined by '.', '_'
		// or '-' to another word, ends in one of those separators, or starts with one.
		return text == text.ToUpper()
			|| System.Text.RegularExpressions.Regex.IsMatch( text, @"[a-z][A-Z]" )
			|| System.Text.RegularExpressions.Regex.IsMatch( text, @"^[a-zA-Z0-9]+[._-][a-zA-Z0-9]+" )
			|| System.Text.RegularExpressions.Regex.IsMatch( text, @"^[a-zA-Z0-9]+[._-]$" )
			|| System.Text.RegularExpressions.Regex.IsMatch( text, @"^[_.-]" )
			;
	}

	public static string SuperTrim( string text ) {
		while( true ) {
			string prev = text;
			// Loops until nothing changes because each Trim strips only its own character: " a., "
			// needs two passes to end as "a".
			text = text.Trim().Trim( '.' ).Trim( ',' ).Trim( ';' );
			if( prev == text ) {
				return prev;
			}
		}
	}

	// Use this for initialization
	IEnumerator Start() {
		foreach( var root in Roots ) {
			var files = UKIO.EnumFilesDeep( root );
			foreach( string file in files ) {
				if( file.EndsWith( ".cs" )
					|| file.EndsWith( ".lua" )
					|| file.EndsWith( ".ini" )
					|| file.EndsWith( ".unity" )
					|| file.EndsWith( ".prefab" )
					) {
					if( file.Contains( "Editor" )
					|| file.Contains( "ProceduralToolkit" )
					|| file.Contains( "DarkTonic" )
					|| file.Contains( "ArtemisTest" )
					|| file.Contains( "Standard Assets" )
					|| file.Contains( "TextMesh Pro" )
					|| file.Contains( "Unity.IO.Compression" )
					|| file.Contains( "Example" )
					|| file.Contains( "RTree" )
					|| file.Contains( "WorldBuilding" )
					|| file.Contains( "Config" )
					|| file.Contains( "Utils" )
					|| file.Contains( "TalGameTest" )
					|| file.Contains( "SkinnedMesh" )
					|| file.Contains( "BlackBoard" )
					|| file.Contains( "Characters" )
					|| file.Contains( "Api" )
					|| file.Contains( "ATGozomb" )
					|| file.Contains( "UnityKit" )
					|| file.Contains( "GoKit" )
					|| file.Contains( "Boomlagoon" )
					|| file.Contains( "Mobs" )
					|| file.Contains( "Kalimba" )
					|| file.Contains( "Lua" )
					|| file.Contains( "Tracking" )
					|| file.Contains( "MireVio" )
					|| file.Contains( "Daikon Forge" )
					|| file.Contains( "HoneyTracks" )
					|| file.Contains( "CielaSpike" )
					|| file.Contains( "JSONObject" )
					|| file.Contains( "Magicolo" )
					) {
						continue;
					}
					var fi = new System.IO.FileInfo( file );
					if( fi.Length > 10 * 1024 * 1024 ) { // 10MB
						continue;
					}
					string[] lines = System.IO.File.ReadAllLines( file );
					bool printed = false;
					foreach( var line in lines ) {
						// Captures serialized m_text values, double-quoted strings that may
						// contain single quotes, and single-quoted strings that may contain double
						// quotes, limited to letters, digits, spaces and . , ; _ -.
						string regexStr = @"(m_text: ['a-zA-Z0-9.,;_ -]+|""['a-zA-Z0-9.,;_ -]+""|'[""a-zA-Z0-9.,;_ -]+')";

						// A line with any of these markers is skipped whole, including any line
						// containing "//", so a literal on such a line is never collected.
						if( line.Contains( "log." )
							|| line.Contains( "UKMessenger" )
							|| line.Contains( "Profiler." )
							|| line.Contains( "//" )
							|| line.Contains( "RegisterCommand" )
							) continue;

						foreach( var m in System.Text.RegularExpressions.Regex.Matches( line, regexStr ) ) {
							var val = m.ToString().Trim( '\'', '\"' ).Replace( "m_text: ", "" );
							if( val.StartsWith( "AC" ) || val.StartsWith( "AS" ) ) continue;
							// Needs at least three distinct letters, so "ok" or "aaa" is dropped,
							// and rejects anything IsCode flags.
							if( CountAZDistinct( val ) < 3 || IsCode( val ) ) continue;
							string freqChars = "";
							// printed makes the file header appear once per file, just before its
							// first kept phrase.
							if( !printed ) {
								Debug.Log( "--- " + file );
							}
							printed = true;
							Debug.LogFormat( "{0} -> {1}", val, freqChars );
							phrases.Add( SuperTrim( val ).ToLower() );
						}
					}
					// Yields once per file that is read, so the scan does not run inside a single
					// frame.
					yield return null;
				}
			}
		}

		Debug.Log( phrases.Distinct().Count() );

		// Each phrase becomes a PO entry with a "???" comment line and an empty msgstr, written in
		// alphabetical order.
		System.IO.File.WriteAllLines( OutputFile, phrases.OrderBy( it => it ).Select( it => string.Format( "\n#. {0}\r\nmsgid \"{1}\"\r\nmsgstr \"{2}\"\n\n        ", (object)"???", (object)it, (object)"" ) ).ToArray() );
	}
}

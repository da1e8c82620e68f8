/*
 * Converts between UTAU tone names and tone numbers over octaves 1 to 7, using a twelve-name table
 * that starts at C.
 */
using System;

namespace Elvelio.LibUtau
{
    /// <summary>
    /// UTAU の音名（"C#4" など）と音番号（C1 = 24、C4 = 60）の変換。
    /// </summary>
    public static class UtauUtils
    {
        private const int
            TONE_NUMBER_C1 = 24,
            TONE_OCTAVE_MIN = 1,
            TONE_OCTAVE_MAX = 7;

        private static readonly string[] TONE_NAMES = new string[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

        /// <summary>
        /// 音名を音番号にする。"C#4" は 61。読めない音名（未設定を含む）は最低音の C1（24）とする。
        /// </summary>
        public static int ToneNameToToneNumber(string oToneName)
        {
            int lOctave;
            // Only the last character is read as the octave, so octaves are single digits from 1
            // to 7. "C#4" gives octave 4 and name index 1, and 24 + 3 × 12 + 1 = 61.
            if (String.IsNullOrEmpty(oToneName) || !Int32.TryParse(oToneName.Substring(oToneName.Length - 1), out lOctave)
                || lOctave < TONE_OCTAVE_MIN || TONE_OCTAVE_MAX < lOctave)
            {
                return TONE_NUMBER_C1;
            }

            // Name matching ignores case, so "c#4" also gives 61.
            int lNameIndex = Array.IndexOf(TONE_NAMES, oToneName.Substring(0, oToneName.Length - 1).ToUpperInvariant());
            if (lNameIndex < 0)
            {
                return TONE_NUMBER_C1;
            }

            return TONE_NUMBER_C1 + (lOctave - TONE_OCTAVE_MIN) * TONE_NAMES.Length + lNameIndex;
        }

        /// <summary>
        /// 音名の番号（C = 0 ～ B = 11）とオクターブの番号（オクターブ 1 = 0）から音名を作る。(1, 3) は "C#4"。
        /// </summary>
        public static string ToneNumberToToneName(int oNameIndex, int oOctaveIndex)
        {
            // oNameIndex must be 0 to 11, or the array access throws; the octave index is not
            // range-checked.
            return TONE_NAMES[oNameIndex] + (oOctaveIndex + TONE_OCTAVE_MIN).ToString();
        }
    }
}

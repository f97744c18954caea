// Stand-in for the libpd C# binding's LibPD class (namespace LibPDBinding; the binding's delegate
// and atom types sit in src/LibPDBinding). Only the members the client calls. No Pure Data engine
// runs here: patches are opened as files and their receive objects noted, messages reach the
// receivers that exist (a patch's [r name] or a Subscribe from C#, which hears the message back
// through the Float event as with libpd), and Process hands back silence, block by block. The
// events take System.Action, since the binding's delegate types live in the client assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace LibPDBinding
{
    public static class LibPD
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<int, HashSet<string>> patches = new Dictionary<int, HashSet<string>>();
        private static readonly HashSet<string> subscriptions = new HashSet<string>();
        private static readonly Regex receiveObject = new Regex(@"#X obj -?\d+ -?\d+ (?:r|receive) ([^\s;,]+)");
        private static int nextPatchHandle = 1001;
        private static int inputChannels;
        private static int outputChannels;
        private static bool audioOpen;

        /// <summary>Text the patch prints.</summary>
        public static event Action<string> Print;

        /// <summary>A float sent to a receiver that C# subscribed to.</summary>
        public static event Action<string, float> Float;

        /// <summary>Samples per channel in one Pd tick.</summary>
        public static int BlockSize
        {
            get { return 64; }
        }

        /// <summary>0 on success, -1 for channel counts or a sample rate out of range.</summary>
        public static int OpenAudio(int inputChannels, int outputChannels, int sampleRate)
        {
            if (inputChannels < 0 || outputChannels < 0 || sampleRate <= 0)
            {
                return -1;
            }
            lock (sync)
            {
                LibPD.inputChannels = inputChannels;
                LibPD.outputChannels = outputChannels;
                audioOpen = true;
            }
            return 0;
        }

        /// <summary>
        /// Switches DSP on or off (the message "pd dsp 1/0"); with no engine the output is silent
        /// either way.
        /// </summary>
        public static void ComputeAudio(bool state)
        {
        }

        /// <summary>
        /// Runs ticks blocks: reads ticks * BlockSize * inputs samples and writes ticks * BlockSize
        /// * outputs samples, all silent. -1 before OpenAudio or with buffers too short.
        /// </summary>
        public static int Process(int ticks, float[] inBuffer, float[] outBuffer)
        {
            int ins, outs;
            lock (sync)
            {
                if (!audioOpen)
                {
                    return -1;
                }
                ins = inputChannels;
                outs = outputChannels;
            }
            int frames = ticks * BlockSize;
            if (ticks < 0 || (inBuffer == null ? ins > 0 : inBuffer.Length < frames * ins) || outBuffer == null || outBuffer.Length < frames * outs)
            {
                return -1;
            }
            Array.Clear(outBuffer, 0, frames * outs);
            return 0;
        }

        /// <summary>
        /// Opens a patch file and returns its handle ($0), or -1 when the file can't be read.
        /// </summary>
        public static int OpenPatch(string filepath)
        {
            string text;
            try
            {
                text = File.ReadAllText(filepath);
            }
            catch (Exception e)
            {
                RaisePrint(string.Format("{0}: can't open ({1})", filepath, e.Message));
                return -1;
            }
            var receivers = new HashSet<string>();
            foreach (Match m in receiveObject.Matches(text))
            {
                receivers.Add(m.Groups[1].Value);
            }
            lock (sync)
            {
                int handle = nextPatchHandle++;
                patches[handle] = receivers;
                return handle;
            }
        }

        public static bool ClosePatch(int p)
        {
            lock (sync)
            {
                return patches.Remove(p);
            }
        }

        /// <summary>Lets C# hear floats sent to sym through the Float event.</summary>
        public static bool Subscribe(string sym)
        {
            if (string.IsNullOrEmpty(sym))
            {
                return false;
            }
            lock (sync)
            {
                subscriptions.Add(sym);
            }
            return true;
        }

        /// <summary>0 when a receiver named recv exists, else -1 (nothing is sent).</summary>
        public static int SendFloat(string recv, float x)
        {
            bool subscribed;
            if (!HasReceiver(recv, out subscribed))
            {
                return -1;
            }
            var handler = Float;
            if (subscribed && handler != null)
            {
                handler(recv, x);
            }
            return 0;
        }

        /// <summary>0 when a receiver named recv exists, else -1.</summary>
        public static int SendBang(string recv)
        {
            bool subscribed;
            return HasReceiver(recv, out subscribed) ? 0 : -1;
        }

        /// <summary>Closes all patches, drops the subscriptions and closes audio.</summary>
        public static void Release()
        {
            lock (sync)
            {
                patches.Clear();
                subscriptions.Clear();
                audioOpen = false;
            }
        }

        private static bool HasReceiver(string recv, out bool subscribed)
        {
            lock (sync)
            {
                subscribed = recv != null && subscriptions.Contains(recv);
                if (subscribed)
                {
                    return true;
                }
                foreach (var receivers in patches.Values)
                {
                    if (recv != null && receivers.Contains(recv))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private static void RaisePrint(string text)
        {
            var handler = Print;
            if (handler != null)
            {
                handler(text);
            }
        }
    }
}

/*
 * Turns command-line arguments into settings on an Options object: each Command holds a key and
 * help texts, and CheckParameter tests one argument against that key. SingleCommand needs the
 * whole argument to equal its key, while ParameterCommand<T> needs the key followed by a value,
 * which it converts to T. A match runs the stored delegate with the Options and logger and returns
 * its bool, and a miss returns null, so a caller can tell "not this command" apart from "this
 * command failed".
 */
using System;
using AlbeRix.Logger;

namespace AlbeRix
{
    internal class SingleCommand : Command
    {
        public SingleCommand(string Parameter, string ShortMessage, string LongMessage, ECommandGroup Group, Func<Options, ILogger, bool> Option)
            : base(Parameter, ShortMessage, LongMessage, Group)
        {
            _Function = Option;
        }

        public SingleCommand(string Parameter, string ShortMessage, string LongMessage, ECommandGroup Group, Action<Options, ILogger> Option)
            : base(Parameter, ShortMessage, LongMessage, Group)
        {
            // Wraps the Action so it fits the Func field, reporting success every time the action
            // returns.
            _Function = delegate (Options o, ILogger l)
            {
                Option(o, l);
                return true;
            };
        }

        private Func<Options, ILogger, bool> _Function;

        public override bool? CheckParameter(string Parameter, Options option, ILogger Logger)
        {
            // The comparison ignores case, so any casing of the key matches, but a value after the
            // key does not.
            if (IsParameter(Parameter, Key))
            {
                return _Function(option, Logger);
            }
            return null;
        }
    }

    internal class ParameterCommand<T> : Command
    {
        public ParameterCommand(string Parameter, string ShortMessage, string LongMessage, ECommandGroup Group, Func<Options, T, ILogger, bool> Option)
            : base(Parameter, ShortMessage, LongMessage, Group)
        {
            _Function = Option;
        }

        public ParameterCommand(string Parameter, string ShortMessage, string LongMessage, ECommandGroup Group, Action<Options, T, ILogger> Option)
            : base(Parameter, ShortMessage, LongMessage, Group)
        {
            // As in SingleCommand, the action is wrapped to return true after it runs.
            _Function = delegate (Options o, T t, ILogger l)
            {
                Option(o, t, l);
                return true;
            };
        }

        private Func<Options, T, ILogger, bool> _Function;

        public override bool? CheckParameter(string Parameter, Options option, ILogger Logger)
        {
            // Value is converted inside GetParameter, so the delegate only ever gets an already
            // typed T.
            if (GetParameter(Parameter, Key, out T Value))
            {
                return _Function(option, Value, Logger);
            }
            return null;
        }
    }

    internal abstract class Command
    {
        public Command(string Key, string ShortMessage, string LongMessage, ECommandGroup Group)
        {
            this.Key = Key;
            this.ShortMessage = ShortMessage;
            this.LongMessage = LongMessage;
            CommandGroup = Group;
        }

        /// <summary>
        /// Returns null when the argument is not for this command, otherwise the handler's result.
        /// </summary>
        public abstract bool? CheckParameter(string Parameter, Options option, ILogger Logger);

        public static bool IsParameter(string Parameter, string Key)
        {
            return Parameter.Equals(Key, StringComparison.InvariantCultureIgnoreCase);
        }


        public static bool GetParameter<T>(string Parameter, string Key, out T Value)
        {
            // The prefix test ignores case and needs Helper.ParamValueCharacter right after the
            // key, so a bare key never matches here.
            if (Parameter.StartsWith(Key + Helper.ParamValueCharacter, StringComparison.InvariantCultureIgnoreCase))
            {
                // Skips the key and one more character, the separator, so the rest of the argument
                // is the raw value.
                object o = Parameter.Substring(Key.Length + 1);
                if (typeof(T) == typeof(string[]))
                {
                    // An array target is split on Helper.ParamSeperator first, because ChangeType
                    // cannot build an array from a string.
                    o = (o as string).Split(Helper.ParamSeperator);
                }
                // If the text cannot be converted to T, ChangeType throws instead of this method
                // returning false.
                Value = (T)Convert.ChangeType(o, typeof(T));
                return true;
            }
            Value = default(T);
            return false;
        }

        public string Key { get; }
        public string ShortMessage { get; }
        public string LongMessage { get; }
        public ECommandGroup CommandGroup { get; }
    }
}

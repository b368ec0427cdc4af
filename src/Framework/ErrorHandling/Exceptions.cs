using System;
using System.Collections.Generic;
using System.Reflection;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Root of the framework's exceptions: carries an error code and the message arguments,
    /// and builds its message from them ("CodeName: arg1, arg2").
    /// </summary>
    public class BaseException : Exception
    {
        private static readonly Lazy<Dictionary<ErrorCode, string>> _codeNames =
            new Lazy<Dictionary<ErrorCode, string>>(FindCodeNames);

        private readonly ErrorCode _errorCode;
        private readonly object[] _arguments;

        public BaseException(ErrorCode code, params object[] args)
            : base(BuildMessage(code, args))
        {
            _errorCode = code;
            _arguments = args ?? new object[0];
        }

        public BaseException(Exception inner, ErrorCode code, params object[] args)
            : base(BuildMessage(code, args), inner)
        {
            _errorCode = code;
            _arguments = args ?? new object[0];
        }

        /// <summary>The error code.</summary>
        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        /// <summary>The message arguments.</summary>
        public object[] Arguments
        {
            get { return _arguments; }
        }

        /// <summary>The name of a code: its ErrorCode member, or the <c>const ErrorCode</c> field that declares it.</summary>
        private static string GetCodeName(ErrorCode code)
        {
            if (Enum.IsDefined(typeof(ErrorCode), code))
            {
                return code.ToString();
            }
            string name;
            return _codeNames.Value.TryGetValue(code, out name) ? name : "ErrorCode " + (int)code;
        }

        private static string BuildMessage(ErrorCode code, object[] args)
        {
            string name = GetCodeName(code);
            if (args == null || args.Length == 0)
            {
                return name;
            }
            return name + ": " + string.Join(", ", args);
        }

        /// <summary>The <c>const ErrorCode</c> fields of the static code classes in this assembly.</summary>
        private static Dictionary<ErrorCode, string> FindCodeNames()
        {
            var names = new Dictionary<ErrorCode, string>();
            foreach (Type type in typeof(BaseException).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.IsLiteral && field.FieldType == typeof(ErrorCode))
                    {
                        names[(ErrorCode)field.GetRawConstantValue()] = field.Name;
                    }
                }
            }
            return names;
        }
    }

    /// <summary>
    /// A failure of the component framework, e.g. a component that cannot initialise.
    /// </summary>
    public class FrameworkException : BaseException
    {
        public FrameworkException(Exception inner, ErrorCode code)
            : base(inner, code)
        {
        }
    }
}

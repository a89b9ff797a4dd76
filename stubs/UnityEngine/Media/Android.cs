// Stand-in for Unity's AndroidJavaClass and AndroidJavaObject: a device stand-in (no Unity code; written
// from the game's calls). Every call is logged and answers a default value; an object result is a new stand-in object.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string className;

        /// <summary>
        /// Any class name is accepted and nothing is loaded, whereas Unity throws when the Java
        /// class cannot be found.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) : this(className, false)
        {
            log("new", args);
        }

        internal AndroidJavaObject(string className, bool quiet)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args) { log(methodName, args); }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            log(methodName, args);
            return answer<ReturnType>(methodName);
        }

        public void CallStatic(string methodName, params object[] args) { log(methodName, args); }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            log(methodName, args);
            return answer<ReturnType>(methodName);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            log(fieldName, null);
            return answer<FieldType>(fieldName);
        }

        /// <summary>
        /// Releases nothing here, whereas Unity frees the underlying Java reference.
        /// </summary>
        public void Dispose()
        {
        }

        private ReturnType answer<ReturnType>(string memberName)
        {
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(ReturnType)))
            {
                return (ReturnType)(object)new AndroidJavaObject(className + "." + memberName, true);
            }
            return default(ReturnType);
        }

        private void log(string memberName, object[] args)
        {
            string arguments = args == null ? "" : "(" + string.Join(", ", args.Select(describe)) + ")";
            Debug.Log("Android: " + className + "." + memberName + arguments);
        }

        private static string describe(object value)
        {
            if (value is Array array)
            {
                return "[" + string.Join(", ", array.Cast<object>().Select(describe)) + "]";
            }
            return value == null ? "null" : value is AndroidJavaObject javaObject ? javaObject.className : value.ToString();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
        }
    }
}

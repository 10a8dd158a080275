// Stand-in for Unity's AndroidJavaObject/AndroidJavaClass: there is no Android device; calls are logged and answer defaults or new inert objects.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (args.Length > 0) Debug.Log("Android (none here): new " + className + "(" + string.Join(", ", args) + ")");
        }

        public void Call(string methodName, params object[] args) => Debug.Log("Android (none here): " + className + "." + methodName);

        public T Call<T>(string methodName, params object[] args) => Answer<T>(methodName);

        public T CallStatic<T>(string methodName, params object[] args) => Answer<T>(methodName);

        public T GetStatic<T>(string fieldName) => Answer<T>(fieldName);

        T Answer<T>(string member)
        {
            Debug.Log("Android (none here): " + className + "." + member);
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + member) : default(T);
        }

        /// <summary>
        /// Empty here; Unity's Dispose releases the Java object reference held through JNI.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

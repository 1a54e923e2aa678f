/*
 * Gives each derived type T one instance, created lazily by Activator on the first read of
 * Instance; T needs a parameterless constructor.
 */
using System;

namespace Quadario.Vlab.ElectrofieldEngine
{
    public abstract class Singleton<T> where T : Singleton<T>
    {
        static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Activator.CreateInstance<T>();
                }
                return _instance;
            }
        }

        protected Singleton() { }
    }
}

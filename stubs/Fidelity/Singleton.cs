// Stand-in for Fidelity's singleton helper: one lazily created instance per type.
namespace Fidelity.Singleton
{
    public static class Singleton<T> where T : class, new()
    {
        private static T instance;
        public static T Instance => instance ??= new T();
    }
}

namespace Bowser {
    /// <summary>
    /// A logic class that is started once it is built and ended when it is no longer used.
    /// </summary>
    public interface ILogicLifecycle<T> {
        T Start();
        void End();
    }
}

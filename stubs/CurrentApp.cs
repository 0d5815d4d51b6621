// Stand-in for the maker's ControlLibrary (not available): single instance check through a named mutex.
using System.Threading;

namespace ControlLibrary
{
    public class CurrentApp
    {
        // Kept alive for the program's lifetime so the name stays taken.
        private Mutex _mutex;

        /// <summary>
        /// Returns false when another instance holds the mutex named key, else takes it and returns true.
        /// name and flag are not used here (the program passes "" and true).
        /// </summary>
        public bool CheckCurrent(string key, string name, bool flag)
        {
            var mutex = new Mutex(true, key, out bool createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            _mutex = mutex;
            return true;
        }

        /// <summary>Releases and disposes the mutex taken by CheckCurrent.</summary>
        public void Close()
        {
            if (_mutex == null)
            {
                return;
            }
            _mutex.ReleaseMutex();
            _mutex.Dispose();
            _mutex = null;
        }
    }
}

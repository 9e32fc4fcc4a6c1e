/*
 * Holds the current user-information event in one process-wide instance and guards it with a
 * single lock. SetUserInfosEvent replaces it, IsUserLogged derives a logged-in flag from it, and
 * GetUserInfosEvent reads it with a bounded wait so a caller cannot block for long.
 */
using cti_win.Sources.Datas;
using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Foundation.Collections;
using Windows.UI.Notifications;
using WinUIEx;

namespace cti_win.Sources.Logic
{
    public class UserInfos_Singleton
    {
        /// <summary>
        /// Null until SetUserInfosEvent is called; every access goes through _lock.
        /// </summary>
        private UserInfosEvent _userInfosEvent;
        private readonly object _lock = new object(); // Objet pour la synchronisation des threads

        private UserInfos_Singleton() { }
        /// <summary>
        /// Lazy builds the instance once, on first access to Instance, and its default mode makes
        /// that creation thread-safe.
        /// </summary>
        private static readonly Lazy<UserInfos_Singleton> _instance = new Lazy<UserInfos_Singleton>(() => new UserInfos_Singleton());
        public static UserInfos_Singleton Instance => _instance.Value;

        public void SetUserInfosEvent(UserInfosEvent? userInfosEvent)
        {
            Logger.Instance.Debug(this, "SetUserInfosEvent...");
            lock (_lock)
            {
                Logger.Instance.Debug(this, "SetUserInfosEvent OK");
                _userInfosEvent = userInfosEvent;
            }
        }

        public bool IsUserLogged()
        {
            Logger.Instance.Debug(this, "IsUserLogged...");
            lock (_lock)
            {
                Logger.Instance.Debug(this, "IsUserLogged OK");
                // True only when the event, its Object and a true Success are all present; a null
                // Success counts as false.
                return _userInfosEvent != null && _userInfosEvent.Object != null && _userInfosEvent.Object.Success.GetValueOrDefault();
            }
        }

        public UserInfosEvent? GetUserInfosEvent()
        {
            Logger.Instance.Debug(this, "GetUserInfosEvent...");
            bool lockTaken = false;

            try
            {
                // Tentative de prendre le verrou pendant 1 seconde maximum
                TimeSpan timeout = TimeSpan.FromMilliseconds(1000);
                // Waits at most one second for the lock; on timeout null is returned, which
                // callers cannot tell apart from no event having been set.
                Monitor.TryEnter(_lock, timeout, ref lockTaken);

                if (lockTaken)
                {
                    Logger.Instance.Debug(this, "GetUserInfosEvent OK");
                    return _userInfosEvent;
                }
                else
                {
                    Logger.Instance.Debug(this, "GetUserInfosEvent KO");
                    return null;
                }
            }
            finally
            {
                Logger.Instance.Debug(this, "GetUserInfosEvent ending...");
                // Exit runs only when the lock was acquired, since exiting a monitor that is not
                // held throws.
                if (lockTaken)
                {
                    Monitor.Exit(_lock); // Libération du verrou
                }
            }
        }

    }
}

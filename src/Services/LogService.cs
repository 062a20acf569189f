/*
 * Writes one audit row to the database's Logs set per call, stamped with local time and the
 * username given to SetUser, or "System" before any user is set.
 */
using JallaRel.Data;
using JallaRel.Models;
using System;
using System.Windows;

namespace JallaRel.Services
{
    public static class LogService
    {
        private static User? _currentUser;

        public static void SetUser(User user)
        {
            _currentUser = user;
        }

        /// <summary>
        /// Each call opens its own context and saves at once. Any exception is swallowed, so
        /// logging never throws to the caller.
        /// </summary>
        public static void Log(string actionRo, string actionEn, string actionFr, string productInfo = "", string level = "Info")
        {
            try
            {
                using var context = new AppDbContext();
                var logEntry = new MovementLog
                {
                    Username = _currentUser?.Username ?? "System",
                    Action = actionRo,
                    ActionEn = actionEn,
                    ActionFr = actionFr,
                    ProductInfo = productInfo,
                    Level = level,
                    Timestamp = DateTime.Now
                };
                context.Logs.Add(logEntry);
                context.SaveChanges();
            }
            catch { }
        }
    }
}

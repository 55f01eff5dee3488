/*
 * Hands out named locks backed by files, so processes that share one directory can exclude each
 * other by lock name.
 */
using Medallion.Threading;
using Medallion.Threading.FileSystem;
using System;
using System.IO;


namespace QuaviNia.XTime.Wechat.API.DistributedLock.Implements
{
    public class DistributedLockFactory : IDistributedLockFactory
    {        
        /// <summary>
        /// Set when the factory is constructed, so later working-directory changes do not affect
        /// where its lock files go.
        /// </summary>
        private readonly DirectoryInfo _lockFileDirectory = new DirectoryInfo(Environment.CurrentDirectory);

        public IDistributedLock Create(string lockName)
        {
            return new FileDistributedLock(_lockFileDirectory, lockName);
        }
    }
}

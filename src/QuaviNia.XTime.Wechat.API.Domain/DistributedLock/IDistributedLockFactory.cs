/*
 * Creates named distributed locks for the services' cache-and-fetch sections.
 */
using Medallion.Threading;

namespace QuaviNia.XTime.Wechat.API.DistributedLock;

public interface IDistributedLockFactory
{
    IDistributedLock Create(string lockName);
}

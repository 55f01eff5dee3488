// Stand-in for DistributedLock.FileSystem: an exclusive lock file in a folder, created by the holder,
// waited for while it exists and removed on release.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Medallion.Threading.FileSystem
{
    public sealed class FileDistributedLock : IDistributedLock
    {
        private readonly string _path;

        public FileDistributedLock(DirectoryInfo lockFileDirectory, string name)
        {
            Name = name;
            var safeName = new string(name.Select(c => char.IsAsciiLetterOrDigit(c) || c == '_' || c == '-' ? c : '_').Take(100).ToArray());
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(name)))[..16];
            _path = Path.Combine(lockFileDirectory.FullName, $"{safeName}_{hash}.lock");
        }

        public string Name { get; }

        public IDistributedSynchronizationHandle? TryAcquire(TimeSpan timeout = default, CancellationToken cancellationToken = default)
            => TryAcquireAsync(timeout, cancellationToken).AsTask().GetAwaiter().GetResult();

        public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => AcquireAsync(timeout, cancellationToken).AsTask().GetAwaiter().GetResult();

        public ValueTask<IDistributedSynchronizationHandle?> TryAcquireAsync(TimeSpan timeout = default, CancellationToken cancellationToken = default)
            => AcquireCoreAsync(timeout, cancellationToken);

        public async ValueTask<IDistributedSynchronizationHandle> AcquireAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => await AcquireCoreAsync(timeout, cancellationToken).ConfigureAwait(false) ?? throw new TimeoutException($"获取锁{Name}超时");

        private async ValueTask<IDistributedSynchronizationHandle?> AcquireCoreAsync(TimeSpan? timeout, CancellationToken cancellationToken)
        {
            var deadline = timeout.HasValue ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
            while (true)
            {
                try
                {
                    // In this stub, holding the lock means creating the file with CreateNew, so a
                    // leftover lock file, for instance after a crash where DeleteOnClose never
                    // ran, blocks later callers; DistributedLock.FileSystem instead opens or
                    // creates the file, holds it exclusively, and creates a missing lock folder.
                    return new Handle(new FileStream(_path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose));
                }
                catch (IOException) when (File.Exists(_path) && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(10, cancellationToken).ConfigureAwait(false);
                }
                catch (IOException) when (File.Exists(_path))
                {
                    return null;
                }
            }
        }

        private sealed class Handle : IDistributedSynchronizationHandle
        {
            private readonly FileStream _lockFile;

            public Handle(FileStream lockFile)
            {
                _lockFile = lockFile;
            }

            public CancellationToken HandleLostToken => CancellationToken.None;

            public void Dispose() => _lockFile.Dispose();

            public ValueTask DisposeAsync() => _lockFile.DisposeAsync();
        }
    }
}

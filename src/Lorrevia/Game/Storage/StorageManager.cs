using System;
using System.IO;
using Lorrevia.Game.Tasks;
using Lorrevia.Utils;
using UnityEngine;

namespace Lorrevia.Game.Storage
{
    public interface IStorageDevice
    {
        ISignedInGamer Gamer { get; }
    }

    /// <summary>
    /// A folder of files; names are paths relative to it.
    /// </summary>
    public interface IStorageFile
    {
        bool FileExists(string name);
        Stream OpenFile(string name, FileMode mode);
    }

    public interface IPlayerStorageFile : IStorageFile
    {
        bool DirectoryExists(string name);
        void CreateDirectory(string name);
        void DeleteFile(string name);
    }

    /// <summary>
    /// Saves go to files under Application.persistentDataPath: the machine's in the folder itself,
    /// each player's in a folder named by the gamer's UniqueId. Work posted here runs through the
    /// TaskManager, so it happens at the next platform Update and its callback right after.
    /// </summary>
    public class StorageManager
    {
        private class StorageFolder : IPlayerStorageFile, IStorageDevice
        {
            private readonly string root;

            public StorageFolder(string root, ISignedInGamer gamer)
            {
                this.root = root;
                Gamer = gamer;
                Directory.CreateDirectory(root);
            }

            public ISignedInGamer Gamer { get; private set; }

            public bool FileExists(string name)
            {
                return File.Exists(Path.Combine(root, name));
            }

            public Stream OpenFile(string name, FileMode mode)
            {
                return new FileStream(Path.Combine(root, name), mode);
            }

            public bool DirectoryExists(string name)
            {
                return Directory.Exists(Path.Combine(root, name));
            }

            public void CreateDirectory(string name)
            {
                Directory.CreateDirectory(Path.Combine(root, name));
            }

            public void DeleteFile(string name)
            {
                File.Delete(Path.Combine(root, name));
            }
        }

        public static StorageManager Instance { get; internal set; }

        /// <summary>
        /// A computer keeps machine-wide files apart from the players' ones.
        /// </summary>
        public bool SupportsMachineStorage
        {
            get { return true; }
        }

        /// <summary>
        /// A signed-in player's folder is always at hand.
        /// </summary>
        public bool PlayerStorageDeviceReady(PlayerIndex player)
        {
            return PlatformInterface.Instance.GetGamer(player) != null;
        }

        /// <summary>
        /// Answers at once with the player's folder, or null when the player is not signed in.
        /// </summary>
        public void AskForStorageDevice(PlayerIndex player, Action<IStorageDevice, PlayerIndex> deviceSelected)
        {
            deviceSelected(GetPlayerFolder(player), player);
        }

        private StorageFolder GetPlayerFolder(PlayerIndex player)
        {
            ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(player);
            return gamer == null ? null : new StorageFolder(Path.Combine(Application.persistentDataPath, gamer.UniqueId), gamer);
        }

        /// <summary>
        /// Work on the machine's files. parameters is handed to the task and to the callback.
        /// </summary>
        public void Post(Action<IStorageFile, object> task, object parameters = null, Action<object, Exception> callback = null)
        {
            TaskManager.Instance.Post(task.Method.Name, () => task(new StorageFolder(Application.persistentDataPath, null), parameters), Done(parameters, callback));
        }

        /// <summary>
        /// Work on a player's files; the container is null when the player is not signed in. The
        /// task notes its progress in the Future it gets.
        /// </summary>
        public void Post(PlayerIndex player, Action<IPlayerStorageFile, object, Future<string>> task, object parameters = null, Action<object, Exception> callback = null)
        {
            TaskManager.Instance.Post(task.Method.Name, () => task(GetPlayerFolder(player), parameters, new Future<string>()), Done(parameters, callback));
        }

        private static Action<Exception> Done(object parameters, Action<object, Exception> callback)
        {
            if (callback == null)
            {
                return null;
            }
            return e => callback(parameters, e);
        }

        /// <summary>
        /// Finishes the work still pending.
        /// </summary>
        public void Dispose()
        {
            TaskManager.Instance.EndAllTasks(null);
        }
    }
}

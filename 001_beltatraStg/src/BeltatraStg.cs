/*
 * Loads the storage factory by reflection from a DLL in the given folder and builds the six
 * workstation storages from their fixed descriptions, publishing them through static properties
 * that the rest of the program reads. Create must run first, because it alone sets the factory
 * that CreateShadowStorages uses. CreateShadowStorages replaces five of the storages with the
 * factory's shadowed versions, leaving Users as it is, and rebuilds the gate adapter over the new
 * Input. The Init methods then open the storages in groups, and Done stops whichever of them are
 * open.
 */
using System;
using System.IO;
using System.Reflection;
using obveza.Logs;
using beltatra.Stg.Properties;

namespace beltatra.Stg
{
    /// <summary>
    /// The workstation's storages. Create loads the storage factory from the Bin folder and creates
    /// the storages (the users storage is opened at once); the Init methods open the others, and for
    /// the operator CreateShadowStorages puts the user interface's shadowed copies in their place
    /// first, with the gates writing through them.
    /// </summary>
    public static class BeltatraStg
    {
        /// <summary>
        /// The assembly name is combined with binDir at load time, and GetType is called with
        /// throwOnError true, so a missing type throws instead of leaving a null factory.
        /// </summary>
        private const string FACTORY_ASSEMBLY = "beltatraStgFile.dll";
        private const string FACTORY_TYPE = "beltatra.Stg.File.FileStoragesFactory";
        /// <summary>
        /// Only Create sets this, so calling CreateShadowStorages before Create throws a
        /// NullReferenceException.
        /// </summary>
        private static IStoragesFactory _factory;

        public static class Storages
        {
            public static IUniversalStorage Input { get; internal set; }
            public static IUniversalStorage Send { get; internal set; }
            public static IUniversalStorage Received { get; internal set; }
            public static IUniversalStorage Accept { get; internal set; }
            public static IUniversalStorage Error { get; internal set; }
            public static IUniversalStorage Users { get; internal set; }

            /// <summary>
            /// A new array is built on every read, always in this order, so Done stops Input first
            /// and Users last; before Create every entry is null.
            /// </summary>
            internal static IUniversalStorage[] All => new[] { Input, Send, Received, Accept, Error, Users };
        }

        public static class GateStorages
        {
            public static IInputStorageAdapterForGates Input { get; internal set; }
        }

        public static void Create(string binDir)
        {
            // CreateInstance needs a public parameterless constructor, and the cast throws
            // InvalidCastException if the loaded type does not implement IStoragesFactory.
            _factory = (IStoragesFactory)Activator.CreateInstance(
                Assembly.LoadFrom(Path.Combine(binDir, FACTORY_ASSEMBLY)).GetType(FACTORY_TYPE, true));
            Storages.Input = _factory.CreateStorage(StorageDescription.Find("inp"));
            Storages.Send = _factory.CreateStorage(StorageDescription.Find("snd"));
            Storages.Received = _factory.CreateStorage(StorageDescription.Find("rcv"));
            Storages.Accept = _factory.CreateStorage(StorageDescription.Find("acp"));
            Storages.Error = _factory.CreateStorage(StorageDescription.Find("err"));
            Storages.Users = _factory.CreateStorage(StorageDescription.Find("usr"));
            // The factory's input storage must also implement IInputStorageAdapterForGates, or
            // this cast throws.
            GateStorages.Input = (IInputStorageAdapterForGates)Storages.Input;
            // Only the users storage is opened here; the rest wait for InitDocumentStg,
            // InitMessageStg and InitErrorStg.
            Storages.Users.Init();
        }

        public static void CreateShadowStorages()
        {
            Storages.Input = _factory.CreateShadowedStorage(Storages.Input);
            Storages.Send = _factory.CreateShadowedStorage(Storages.Send);
            Storages.Received = _factory.CreateShadowedStorage(Storages.Received);
            Storages.Accept = _factory.CreateShadowedStorage(Storages.Accept);
            Storages.Error = _factory.CreateShadowedStorage(Storages.Error);
            // This must come after the Input replacement above, so that gates write through the
            // shadowed input storage rather than the original.
            GateStorages.Input = (IInputStorageAdapterForGates)_factory.CreateStorageForGates(Storages.Input);
        }

        public static void InitDocumentStg()
        {
            Storages.Input.Init();
            Storages.Accept.Init();
        }

        public static void InitMessageStg()
        {
            Storages.Send.Init();
            Storages.Received.Init();
        }

        public static void InitErrorStg()
        {
            Storages.Error.Init();
        }

        /// <summary>
        /// Stops every open storage; a failure is logged and the others are still stopped. step is
        /// called once per storage.
        /// </summary>
        public static void Done(EventHandler step)
        {
            foreach (var storage in Storages.All)
            {
                // A null slot is skipped before step is reached, so step runs once per existing
                // storage and not once per slot.
                if (storage == null) continue;
                try
                {
                    // The IsInited check leaves alone any storage whose Init method was never
                    // called, for example the message storages when InitMessageStg did not run.
                    if (storage.IsInited) storage.Done();
                }
                catch (Exception ex)
                {
                    ObvezaLog.Print(LogMsgTypes.Error, Resources.beltatraStgDoneStopStorageErrorAction,
                        string.Format(Resources.beltatraStgDoneStopStorageErrorText, ex.Message));
                }
                // Runs after the try block, so step still fires for a storage whose Done threw;
                // the sender is that storage.
                step?.Invoke(storage, EventArgs.Empty);
            }
        }
    }
}

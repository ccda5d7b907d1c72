using beltatra.Common.UI;
using beltatra.Stg;

namespace beltatra.Mon
{
    /// <summary>
    /// The operator's list of documents: a MasterDetailControl over the input storage (the host
    /// may point MasterStorage at the accepted documents), made on first use; Done keeps its
    /// layout in the user's options.
    /// </summary>
    public static class DocView
    {
        static MasterDetailControl view;

        public static MasterDetailControl View => view ?? (view = MonView.Create("DocView", BeltatraStg.Storages.Input));

        public static void Done()
        {
            MonView.Done(ref view);
        }
    }

    /// <summary>
    /// The list of messages sent (the send storage); RcvView lists the received ones.
    /// </summary>
    public static class MsgView
    {
        static MasterDetailControl view;

        public static MasterDetailControl View => view ?? (view = MonView.Create("MsgView", BeltatraStg.Storages.Send));

        public static void Done()
        {
            MonView.Done(ref view);
        }
    }

    /// <summary>
    /// The list of messages received (the received storage the exchange writes).
    /// </summary>
    public static class RcvView
    {
        static MasterDetailControl view;

        public static MasterDetailControl View => view ?? (view = MonView.Create("RcvView", BeltatraStg.Storages.Received));

        public static void Done()
        {
            MonView.Done(ref view);
        }
    }

    static class MonView
    {
        internal static MasterDetailControl Create(string section, IStorageForGui storage)
        {
            MasterDetailControl view = new MasterDetailControl { OptionsSection = section, OptionsPrefix = "", MasterStorage = storage };
            view.ApplyOptions();
            return view;
        }

        internal static void Done(ref MasterDetailControl view)
        {
            if (view == null)
                return;
            view.StoreOptions();
            view.Dispose();
            view = null;
        }
    }
}

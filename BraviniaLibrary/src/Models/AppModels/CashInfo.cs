/*
 * Holds four string fields behind pass-through properties, and Set assigns them in one call.
 */
namespace BraviniaLibrary.Models.AppModels
{
    public class CashInfo
    {
        private string _id;
        private string _name;
        private string _storeId;
        private string _note;

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string StoreId
        {
            get => _storeId;
            set => _storeId = value;
        }

        public string Note
        {
            get => _note;
            set => _note = value;
        }

        /// <summary>
        /// Id and Name are always overwritten, but StoreId and Note change only when a non-empty
        /// value is passed. A call to Set(id, name) therefore keeps any earlier store and note
        /// instead of clearing them, and there is no way to reset them to empty through this
        /// method.
        /// </summary>
        public void Set(string id, string name, string store = "", string note = "")
        {
            Id = id;
            Name = name;
            if (!string.IsNullOrEmpty(store))
            {
                StoreId = store;
            }
            if (!string.IsNullOrEmpty(note))
            {
                Note = note;
            }
        }
    }
}

// Stand-in for the Mosframe scroll view library (not rebuilt), with only the members the project
// calls. No scrolling: every item is made.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mosframe
{
    public interface IDynamicScrollViewItem
    {
        void onUpdateItem(int index);
    }

    public class DynamicScrollView : MonoBehaviour
    {
        public int totalItemCount;

        /// <summary>
        /// Set by the host; without it, refresh makes no items.
        /// </summary>
        public GameObject itemPrototype;

        private readonly List<GameObject> _items = new List<GameObject>();

        public void refresh()
        {
            _items.ForEach(Destroy);
            _items.Clear();
            for (int i = 0; itemPrototype != null && i < totalItemCount; i++)
            {
                var item = Instantiate(itemPrototype);
                item.transform.parent = transform;
                item.SetActive(true);
                _items.Add(item);
                foreach (var view in item._components.OfType<IDynamicScrollViewItem>())
                {
                    view.onUpdateItem(i);
                }
            }
        }
    }
}

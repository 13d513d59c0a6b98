// Stand-in for the RecyclableListView plug-in: a list that takes its rows from a pool and hands them back.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RecyclableListView
{
    public interface IListItemPool
    {
        RecyclableListItemBase CreateItem();
        void StoreItem(RecyclableListItemBase item);
    }

    public class RecyclableListItemBase : MonoBehaviour
    {
        public int Index { get; set; }

        public virtual void Clear()
        {
        }
    }

    public class RecyclableList : MonoBehaviour
    {
        public event Action<RecyclableListItemBase> onItemLoaded;
        public List<RecyclableListItemBase> itemsList = new List<RecyclableListItemBase>();

        IListItemPool pool;

        public void Create(int count, IListItemPool pool)
        {
            this.pool = pool;
            for (int i = 0; i < count; i++)
            {
                RecyclableListItemBase item = pool.CreateItem();
                if (item == null)
                    continue;
                item.Index = i;
                item.transform.SetParent(transform, false);
                item.gameObject.SetActive(true);
                itemsList.Add(item);
                if (onItemLoaded != null)
                    onItemLoaded(item);
            }
        }

        public void Clear()
        {
            for (int i = 0; i < itemsList.Count; i++)
            {
                itemsList[i].gameObject.SetActive(false);
                if (pool != null)
                    pool.StoreItem(itemsList[i]);
            }
            itemsList.Clear();
        }
    }
}

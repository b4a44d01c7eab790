/*
 * Pairs a cached value with the UTC time it was created, which is later used to judge expiry.
 */
using System;

namespace DAL.Cache
{
    public class CacheItemInfo<T>
    {
        public CacheItemInfo(T data)
        {
            CreationTime = DateTime.UtcNow;
            Data = data;
        }
               
        public T Data { get; set; }

        public DateTime CreationTime { get; set; }
    }
}

/*
 * Wraps a BlockingCollection as a first-in, first-out producer/consumer queue with task-returning
 * methods, where Complete ends writing so that draining reads can finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VSafe_Agent.Backup
{
    public class Channel<T>
    {
        private readonly BlockingCollection<T> _queue = new BlockingCollection<T>();

        public int Count => _queue.Count;

        public async Task WriteAsync(T item)
        {
            _queue.Add(item);
            await Task.Yield();
        }

        public async Task<T> ReadAsync()
        {
            // Take blocks a thread-pool thread until an item arrives; once Complete has run and
            // the queue is empty, the task faults with InvalidOperationException.
            return await Task.Run(() => _queue.Take());
        }

        public Task<List<T>> ReadAllToListAsync()
        {
            var list = new List<T>(_queue.Count);
            // Blocks the calling thread, ending only after Complete has been called and every item
            // is consumed.
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                list.Add(item);
            }
            return Task.FromResult(list);
        }

        public void Complete()
        {
            // Any later Add throws InvalidOperationException.
            _queue.CompleteAdding();
        }

        public bool IsCompleted => _queue.IsCompleted;
    }
}

/*
 * A Queue that raises QueueStateChanged only for an Enqueue made while not busy, then marks itself
 * busy and stays silent for later items until QueueAvailable clears the flag.
 */
using System;
using System.Collections.Generic;

namespace lordaLix.RT.Library
{
    public class ObservableQueue<T> : Queue<T>
    {
        public EventHandler QueueStateChanged { get; set; }
        private bool QueueBusy = false;

        public void Enqueue(T item)
        {
            base.Enqueue(item);

            if(!QueueBusy)
            {
                QueueBusy = true;
                QueueStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void QueueAvailable()
        {
            QueueBusy = false;
        }
    }
}

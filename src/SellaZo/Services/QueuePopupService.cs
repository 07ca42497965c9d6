/*
 * Keeps a first-in, first-out queue of popup states waiting to be shown. Callers enqueue states
 * and later dequeue them in order, and they can peek at the head or check for a queued level-up
 * without removing anything. An empty queue yields None rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace SellaZo.Services
{
    public class QueuePopupService
    {
        private Queue<QueuePopupState> _popupQueue = new Queue<QueuePopupState>();

        public QueuePopupService()
        {
        }

        public void EnqueuePopupState(QueuePopupState qp)
        {
            _popupQueue.Enqueue(qp);
        }

        /// <summary>
        /// Returns None when the queue is empty, so a None result means either an empty queue or an
        /// explicitly queued None.
        /// </summary>
        public QueuePopupState DequeuePopupState()
        {
            if (_popupQueue.Count > 0)
                return _popupQueue.Dequeue();
            else
                return QueuePopupState.None;

        }

        public int QueueCount
        {
            get { return _popupQueue.Count; }
        }

        public void PrintQueueValues()
        {
            PrintValues(_popupQueue);
        }

        /// <summary>
        /// Each element is cast to QueuePopupState; an enumerable holding any other type throws
        /// InvalidCastException. The values are joined with spaces and logged at error level.
        /// </summary>
        public void PrintValues(IEnumerable queue)
        {
            string printString = string.Empty; 
            foreach (QueuePopupState popupState in queue)
            {
                printString= printString+" "+popupState;
            }
            Debug.LogError(printString);
        }
        
        public bool HaveLevelUpPopupInQueue()
        {
            // Scans the whole queue, so it finds a Levelup at any position, not just at the head.
            return (_popupQueue.Count(x => x == QueuePopupState.Levelup) > 0);
        }

        public bool IsPopupStateAtTop(QueuePopupState s)
        {
            // Checks Count first because Peek on an empty Queue throws InvalidOperationException.
            return ((_popupQueue.Count > 0) && (_popupQueue.Peek() == s));
        }

        public enum QueuePopupState
        {
            /// <summary>
            /// None is the first member, so it is also default(QueuePopupState); DequeuePopupState
            /// returns it for an empty queue.
            /// </summary>
            None,
            Levelup,
            QuestReward,
            QuestAutoStart,
            QuestPanelShow,
            CrossPromoGreeting,
            CrossPromoFarewell,
            TaskPanelShow,
            SmartAds,
            SpecialDeal,
            SalesReport,
            ContestWinner,
            ContestResult,
            ContestStarted,
            Profile,
            ClubCreate,
            ClubFind,
            ClubInfo,
            ClubInfoEdit,
            ClubIconEdit,
            GooglePanelShow,
            JoinClub,
            ChangeLeader,
            ReturningSalesReport,
            MysteryBox,
            DailySpecial
        }
    }
}

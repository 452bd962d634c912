/*
 * Describes one barter: a quantity of one item Will gives and a quantity of another item the
 * visitor receives, priced with ItemPriceManager raw prices. CalculateOffer must run before
 * GetReaction; otherwise both thresholds stay 0 and only totals of 0 or less are rejected.
 */
using UnityEngine;
using System;

namespace Moonlighter.DLC.WandererDungeon
{
    [Serializable]
    public class HaggleOffer
    {
        public enum HaggleReaction
        {
            None,
            Accept,
            RejectMinimum,
            RejectInsult
        }

        private ItemMaster _itemForWill;
        private int _itemForWillQuantity;

        private ItemMaster _itemForVisitor;
        private int _itemForVisitorQuantity;

        private int _itemRatio;

        private int _tries;

        private int _insultOffer;
        private int _minimumOffer;

        /// <summary>
        /// Runs the three-argument constructor first, then overwrites its computed quantity with
        /// the given one and sets the ratio. The other constructor leaves the ratio at 0.
        /// </summary>
        public HaggleOffer(ItemMaster haggledOver, int haggledOverQuantity, ItemMaster offer, int offerQuantity, int itemRatio) :
            this(haggledOver, haggledOverQuantity, offer)

        {
            _itemForVisitorQuantity = offerQuantity;
            _itemRatio = itemRatio;
        }

        public HaggleOffer(ItemMaster haggledOver, int haggledOverQuantity,
            ItemMaster offer)

        {
            _itemForWill = haggledOver;
            _itemForWillQuantity = haggledOverQuantity;
            _itemForVisitor = offer;

            int willPrice = ItemPriceManager.Instance.GetRawCorrectPrice(haggledOver, false) *
                haggledOverQuantity;

            int visitorItemPrice = ItemPriceManager.Instance.GetRawCorrectPrice(offer, false);

            // Rounds up and adds one, so the offer always exceeds Will's value. For example, two
            // items at 150 give 300, and a visitor item at 70 gives ceil(4.29) + 1 = 6.
            _itemForVisitorQuantity = Mathf.CeilToInt((float) willPrice / (float) visitorItemPrice) + 1;
        }

        public ItemMaster ItemForWill => _itemForWill;
        public ItemMaster ItemForVisitor => _itemForVisitor;
        public int ItemForWillQuantity => _itemForWillQuantity;
        public int ItemForVisitorQuantity => _itemForVisitorQuantity;
        public int InsultOffer => _insultOffer;
        public int MinimumOffer => _minimumOffer;
        public int ItemRatio => _itemRatio;

        public int Tries => _tries;

        public void CalculateOffer(float minMod, float insultMod)
        {
            int totalPrice = ItemPriceManager.Instance.GetRawCorrectPrice(_itemForVisitor, false) *
                _itemForVisitorQuantity;

            // The cast truncates, so a minMod of 0.8 on 601 gives 480.
            _minimumOffer = (int) (minMod * totalPrice);
            _insultOffer = (int) (insultMod * totalPrice);
        }

        // Visitors yield one of the three responses depending on the set minimum and insult
        // offers and the right value of the items offered
        public HaggleReaction GetReaction(int quantity)
        {
            int totalPrice = ItemPriceManager.Instance.GetRawCorrectPrice(_itemForVisitor, false) *
                quantity;

            // Insult is tested first, so a total at or below both thresholds counts as an insult.
            // With thresholds of 300 and 480 and a unit price of 100, quantity 3 is an insult, 4
            // is rejected as below minimum, and 5 is accepted.
            if (totalPrice <= _insultOffer)
            {
                return HaggleReaction.RejectInsult;
            }

            if (totalPrice <= _minimumOffer)
            {
                return HaggleReaction.RejectMinimum;
            }

            return HaggleReaction.Accept;
        }

        public void SetTries(int tries)
        {
            _tries = tries;
        }

        public void InitTries()
        {
            // The integer Range excludes its upper bound, so a fresh offer gets 2 or 3 tries.
            _tries = UnityEngine.Random.Range(2, 4);
        }
    }
}

// Stand-in for the modding utility library (ModdingUtils): giving a card to a player.
namespace ModdingUtils.Utils
{
    public class Cards
    {
        public static readonly Cards instance = new Cards();

        /// <summary>Adds the card to the player's cards.</summary>
        public void AddCardToPlayer(Player player, CardInfo card, bool reassign = false, string twoLetterCode = "", float forceDisplay = 0f, float forceDisplayDelay = 0f, bool addToCardBar = true)
            => player.data.currentCards.Add(card);
    }
}

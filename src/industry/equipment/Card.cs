/*
 * Groups card effects and applies them to a building together; Management calls Activate when a
 * card is added and Deactivate when it is removed.
 */
using meldenex.industry.cards.effects;

namespace meldenex.industry.equipment
{
    public class Card
    {
        public string id;
        public CardEffect[] cardEffects;

        public Card(CardEffect[] cardEffects)
        {
            this.cardEffects = cardEffects;
        }

        public void Activate(Building building)
        {
            // Effects run from last to first, so when two effects set the same field, the one
            // earlier in the array is applied last and wins.
            for (int i = cardEffects.Length-1; i >= 0 ; i--)
            {
                cardEffects[i].Activate(building);
            }
        }

        public virtual void Deactivate(Building building)
        {
            for (int i = cardEffects.Length-1; i >= 0; i--)
            {
                cardEffects[i].Deactivate(building);
            }
        }
    }
}

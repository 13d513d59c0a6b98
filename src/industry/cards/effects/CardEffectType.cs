/*
 * Lists the kinds of effect a card can apply.
 */
namespace meldenex.industry.cards.effects
{
    public enum CardEffectType { Production, SellPrice, Deposits, Storage }
}

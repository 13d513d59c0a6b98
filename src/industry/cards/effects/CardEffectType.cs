namespace meldenex.industry.cards.effects
{
    public enum CardEffectType { SellPrice, Deposits, Storage }
}

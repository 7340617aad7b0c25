namespace CalvoDex
{
    // The five elements. Order matches ElementDamage: Rock pairs with the engine's
    // Blunt damage and Ice with the engine's Frost damage.
    internal enum Element
    {
        /// <summary>
        /// Members are declared in the same order as ElementDamage, so each element sits at the
        /// same position as its damage type.
        /// </summary>
        Lightning,
        Rock,
        Fire,
        Poison,
        Ice
    }

    internal enum ElementDamage
    {
        Lightning, // engine Lightning
        Blunt,     // engine Blunt
        Fire,      // engine Fire
        Poison,    // engine Poison
        Frost      // engine Frost
    }
}

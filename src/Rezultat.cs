namespace ZenvoVan
{
    // Starea unei verificări: OK, ATENTIE (de verificat), RISC, INFO (doar informativ).
    public enum Stare { OK, ATENTIE, RISC, INFO }

    // Un rând din raport: o verificare a unui strat.
    public sealed class Rezultat
    {
        public string Strat;
        public string Verificare;
        public Stare Stare;
        public string Detaliu;
        /// <summary>
        /// False when the check could not be measured automatically on this computer.
        /// </summary>
        public bool Masurat;
    }
}

/*
 * Supplies random first names for horses and people from fixed in-code lists. Each getter picks
 * one entry with integer Random.Range, whose exclusive upper bound equals the list length, so
 * every index, including the last, is equally likely. The gender overloads send Male to the
 * stallion or man list and every other value to the mare or woman list.
 */
using UnityEngine;


namespace SELTAVEL
{
    public static class STATIC_DATA
    {

        /// <summary>
        /// These are shared static arrays, so changing an entry at runtime changes every later
        /// draw.
        /// </summary>
        private static string[] randomNames_Stallion = { "Abel", "Amadeus", "Amigo", "Benji", "Binkie", "Buddy", "Castillo", "Clark", "Caspar", "Dalton", "Dobber", "Dorado", "Elvis", "Enzo", "Ellanor", "Flame", "Frikandel", "Fire", "Generaal", "Guinness", "Ginger", "Hannibal", "Hero", "Henry", "Ido", "Iwan", "Jacco", "Joker", "Jumper", "Kane", "Kenny", "Kruimel", "Lector", "London", "Leopold", "Macho", "Mars", "Moonshine", "Nevil", "Noran", "Nobel", "Oberon", "Otis", "Olivier", "Pablo", "Pepper", "Picasso", "Qwinte", "Ramses", "Ronaldo", "Robin", "Shadow", "Shaggy", "Smoke", "Tommy", "Tornado", "Twister", "Ukkie", "Utah", "Vingino", "Wodan", "Waldo", "Xenos", "Yasri", "Zep", "Zwervertje" };
        private static string[] randomNames_Mare = { "Ace", "Angle", "Ametist", "Bianca", "Beauty", "Britney", "Calypso", "Christine", "Cosmo", "Dancer", "Destiny", "Dreamer", "Elena", "Esmee", "Emma", "Famke", "Felicity", "Freedom", "Gigi", "Grace", "Guusje", "Hanna", "Hippy", "Heaven", "Indigo", "Isabell", "Jazz", "Jolie", "Jane", "Kayleigh", "Kip", "Kadona", "Lady", "Linux", "Lovely", "Madelief", "Madonna", "Minstral", "Nadia", "Nebraska", "Nynke", "Ophelia", "Othella", "Odara", "Pebbles", "Penny", "Prinses", "Queen", "Rianna", "Rose", "Roxy", "Safraan", "Savanna", "Snoopy", "Thunder", "Toscane", "Trisha", "Ushi", "Vossie", "Wildfire", "Xandra", "Ysabell", "Zoey" };
        private static string[] randomNames_Man = new string[] { "Reinder", "Jannes", "Leendert", "Hein", "Ton", "Reinier", "Goos", "Marten", "Tijs", "Jo", "Felix", "Petrus", "Samuel", "Hilbert", "Wiebe", "Bram", "Theo", "Marko", "Sjoerd", "Melvin", "Roeland", "Bernhard", "Anthonie", "Ab", "Andreas", "Eric", "Heinke", "Remco", "Pepijn", "Wim", "Dries", "Jef", "Ryan", "Werner", "Floris", "Valentin" };
        /// <summary>
        /// One name appears twice in this list, so it is drawn twice as often as the others.
        /// </summary>
        private static string[] randomNames_Woman = new string[] { "Jacqueline", "Jolanda", "Cornelia", "Mirjam", "Pearl", "Alida", "Sanne", "Nienke", "Yvette", "Isabella", "Lieke", "Johanna", "Tineke", "Margriet", "Valerie", "Myrthe", "Adriana", "Anouk", "Eva", "Marlies", "Suzanne", "Olga", "Willemina", "Margaretha", "Floortje", "Kristin", "Gesina", "Veronica", "Petronella", "Katja", "Petunia", "Ineke", "Nathalie", "Grietje", "Valerie", "Marianne" };



        public static string Get_StallionName() => randomNames_Stallion[Random.Range(0, randomNames_Stallion.Length)];
        public static string Get_MareName() => randomNames_Mare[Random.Range(0, randomNames_Mare.Length)];
        public static string Get_HorseName(Gender gender) =>
            gender == Gender.Male ? Get_StallionName() : Get_MareName();
        /// <summary>
        /// Casts the integer straight to Gender, so any integer other than Male's value, even one
        /// outside the enum, gives a mare name.
        /// </summary>
        public static string Get_HorseName(int gender) => Get_HorseName((Gender)gender);

        public static string Get_ManName() => randomNames_Man[Random.Range(0, randomNames_Man.Length)];
        public static string Get_WomanName() => randomNames_Woman[Random.Range(0, randomNames_Woman.Length)];
        public static string Get_HumanName(Gender gender) =>
            gender == Gender.Male ? Get_ManName() : Get_WomanName();
        /// <summary>
        /// Uses the same cast as the horse overload, so any value other than Male's gives a woman's
        /// name.
        /// </summary>
        public static string Get_HumanName(int gender) => Get_HumanName((Gender)gender);
        /// <summary>
        /// Ignores gender and draws half and half: Random.Range(0, 2) returns 0 or 1, and 1 picks a
        /// man's name.
        /// </summary>
        public static string Get_HumanName() => Random.Range(0, 2) == 1 ? Get_ManName() : Get_WomanName();
    }

}

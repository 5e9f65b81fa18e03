namespace DalviVio.Core
{
    /// <summary>
    /// Reads the registration values ("email", "key") that License stores.
    /// </summary>
    public static class Reg
    {
        public static string ReadValue(string name)
        {
            return License.readValue(name);
        }
    }
}

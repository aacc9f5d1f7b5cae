namespace mum
    {
    /// <summary>
    /// Holds only a path. Nothing here checks or uses it.
    /// </summary>
    public class mumLicense
        {
        public string Path { get; set; }

        public mumLicense()
            {
            } // constructor

        } // class mumLicense
    } // Namespace mum

namespace CommonCS
{
    /// <summary>
    ///   Container class for the names of the WSTrust SOAP header
    /// </summary>
    public static class CustomHeaderNames
    {
        public const string KeyName = "Key";
        public const string CustomHeaderName = "Security";

        public const string CustomHeaderNamespace =
            "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    }
}

namespace KIWIMonitor.StationElements
{
    /// <summary>
    /// Сигнатура устройства и название его модели.
    /// </summary>
    public class SignatureItem
    {
        public string Signature { get; set; }
        public string Name { get; set; }

        public SignatureItem(string signature, string name)
        {
            Signature = signature;
            Name = name;
        }
    }
}

namespace SchiesssportManagerW
{
    /// <summary>
    /// One line of the .smx import preview (W1101Exchange.Preview): the incoming record, the local
    /// session it meets, and what the import proposes. Only a preview whose incoming state may be
    /// taken over at all keeps CanApplyIncoming; an old package against an extended record loses it.
    /// </summary>
    internal sealed class W1101ExchangePreview
    {
        public SmxJsonNode Incoming;
        public MobileSessionRecord Existing;
        public string Status = "";
        public string Reason = "";
        public bool Apply;
        public bool Conflict;
        public bool CanApplyIncoming = true;
        public string RuleChecksum = "";
        public string LocalDisciplineKey = "";
        public string ExternalCompetitionId = "";
    }
}

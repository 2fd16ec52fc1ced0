namespace EvtaRel.UI.Services
{
    /// <summary>
    /// Carries a chosen file from the screen it was chosen on to the next
    /// one for the same client.
    /// </summary>
    public sealed class ReferralFileHandoff
    {
        /// <summary>
        /// Only one file is held; a later Put replaces an earlier one, whichever client it was for.
        /// </summary>
        public void Put(int clientId, string fileName, byte[] bytes) =>
            _held = (clientId, fileName, bytes);

        public void Clear() => _held = null;

        /// <summary>
        /// Takes what was handed to <paramref name="clientId"/>, and only that
        /// client - a file left for another client is not offered.
        /// </summary>
        public bool TryTake(int clientId, out string fileName, out byte[] bytes)
        {
            if (_held is { } held && held.ClientId == clientId)
            {
                // Taken once; a second TryTake for the same client returns false.
                _held = null;
                fileName = held.FileName;
                bytes = held.Bytes;
                return true;
            }

            // On a miss the outputs are empty rather than null, so callers can use them without
            // checks.
            fileName = string.Empty;
            bytes = [];
            return false;
        }

        private (int ClientId, string FileName, byte[] Bytes)? _held;
    }
}

namespace BelraLix
{
    public sealed partial class UniTextBuffers
    {
        /// <summary>Drops the values kept under the key, so a later user of the key starts afresh.</summary>
        public void ReleaseAttributeData(string key)
        {
            if (!attributeData.TryGetValue(key, out object data)) return;
            attributeData.Remove(key);
            if (data is IResettableAttribute resettable) resets.Remove(resettable.Reset);
        }
    }
}

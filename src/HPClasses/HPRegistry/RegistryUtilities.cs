namespace HPRegistry
{
    using Microsoft.Win32;

    public class RegistryUtilities
    {
        // Rename method which copies the existing key with all the sub keys and deletes the original
        public bool RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            // The copy must finish before the delete. If the target name already exists, its
            // values are overwritten and extra subkeys stay.
            this.CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);

            return true;
        }


        // Copy method which uses the recurse method to copy the existing key and all the sub keys
        public bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            //Create new key
            RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);

            //Open the sourceKey we are copying from
            RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);

            RecurseCopyKey(sourceKey, destinationKey);

            return true;
        }


        // recurse copy
        private void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            //copy all the values
            foreach(string name in sourceKey.GetValueNames())
            {
                // The kind is read separately so that types such as ExpandString and Binary
                // survive the copy.
                RegistryValueKind valueKind = sourceKey.GetValueKind(name);
                // DoNotExpandEnvironmentNames keeps %VAR% text raw. Without it, an ExpandString
                // would be written back already expanded.
                object objValue = sourceKey.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);

                destinationKey.SetValue(name, objValue, valueKind);
            }

            //For Each subKey 
            //Create a new subKey on destinationKey 
            //Call yourself passing the sourceSubKey and the newly created destination key.
            foreach(string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                // Each level recurses once, so the depth of the copy equals the depth of the
                // source tree.
                RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
                RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
                RecurseCopyKey(sourceSubKey, destSubKey);
            }
        }
    }
}

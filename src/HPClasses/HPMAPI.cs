/*
 * Builds a Simple MAPI message from the collected recipients, subject and body and hands it to
 * MAPISendMail with the dialog flag, so the user's mail program shows the message for editing. The
 * recipients are written into an unmanaged array of MapiRecipDesc, which lives only for the call
 * and is released in finally. Recipients pile up across calls, since nothing here clears the list.
 */
namespace HPClasses
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    // Öffnet eine neue E-Mail im Standard-Mailprogramm über Simple MAPI (mapi32.dll)
    public class HPMAPI
    {
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        private const int MAPI_LOGON_UI = 0x00000001;
        private const int MAPI_DIALOG = 0x00000008;
        private const int MAPI_TO = 1;
        private const int MAPI_E_FAILURE = 2;

        private readonly List<string> m_Recipients = new List<string>();

        public void AddRecipientTo(string Email)
        {
            m_Recipients.Add(Email);
        }

        // Zeigt die Mail im Mailprogramm an; liefert den MAPI Rückgabewert (0 = Erfolg)
        public int SendMailPopup(string Subject, string Body)
        {
            int size = Marshal.SizeOf(typeof(MapiRecipDesc));
            // At least one element is allocated, so AllocHGlobal never gets a size of 0 when there
            // are no recipients.
            IntPtr recips = Marshal.AllocHGlobal(size * Math.Max(1, m_Recipients.Count));
            try
            {
                for (int i = 0; i < m_Recipients.Count; i++)
                {
                    // The address is given in MAPI's type:address form, with SMTP as the type.
                    MapiRecipDesc r = new MapiRecipDesc { recipClass = MAPI_TO, name = m_Recipients[i], address = "SMTP:" + m_Recipients[i] };
                    // false is passed because the block is fresh and holds no old strings to free.
                    // The ANSI copies of name and address made here are freed by DestroyStructure
                    // in finally.
                    Marshal.StructureToPtr(r, recips + i * size, false);
                }
                MapiMessage msg = new MapiMessage { subject = Subject, noteText = Body, recipCount = m_Recipients.Count, recips = recips };
                // Because MapiMessage is a class, it is passed as a pointer to its structure. With
                // a zero session MAPISendMail logs on by itself, and MAPI_LOGON_UI lets it show a
                // logon dialog if one is needed.
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, MAPI_DIALOG | MAPI_LOGON_UI, 0);
            }
            catch (DllNotFoundException)
            {
                // Without mapi32.dll the method returns the general MAPI failure code 2; any other
                // exception reaches the caller.
                return MAPI_E_FAILURE;
            }
            finally
            {
                for (int i = 0; i < m_Recipients.Count; i++)
                    Marshal.DestroyStructure(recips + i * size, typeof(MapiRecipDesc));
                Marshal.FreeHGlobal(recips);
            }
        }

        /// <summary>
        /// Field order and types follow the native MapiMessage layout, so reordering them breaks
        /// the marshalled structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }
    }
}

using System.Reflection;
using System.Runtime.InteropServices;

namespace ZalreTix.Remote.Utils
{
    /// <summary>
    /// Gives tools for assembly security.
    /// </summary>
    /// 
    /// http://www.GotDotNet.com/Community/UserSamples/Details.aspx?SampleGuid=303B92F4-60C2-46F7-8358-FB0EDECAE230
    /// 
    /// <code>
    /// AssemblyStrongNameUtils.IsTrusted(Assemblry.GetExecutingAssembly);
    /// </code>
    /// Returns true if the executing assembly is signed and if its public key is equal to the one created for the exe.
    public class AssemblyUtils
    {
        /// <summary>
        /// This function will validate an assembly's strongname.
        /// </summary>
        /// <param name="filePath">
        /// </param>
        /// <param name="forceVerification">
        /// </param>
        /// <param name="wasVerified">
        /// </param>
        /// <returns>
        /// If the function succeeds, it returns a value of true. If the specified assembly does not have a strong name or if its strong-name signature is not valid,the function returns false and indicates the error in the return parameter,wasVerified.
        /// </returns>
        [DllImport("mscoree.dll", CharSet=CharSet.Unicode)]
        private static extern bool StrongNameSignatureVerificationEx(string filePath, 
            bool forceVerification, ref bool wasVerified);

        /// <summary>
        /// Returns the fact an assembly is signed and its public key is equal to the one created for the caller exe.
        /// </summary>
        /// <param name="target">
        /// </param>
        /// <returns>
        /// </returns>
        public static bool IsTrusted(Assembly target)
        {
            // Gets the caller executing to compare its public key
            byte[] publicKey = Assembly.GetExecutingAssembly().GetName().GetPublicKey();

            // The reference key is this library's own key, so a target only passes if it was
            // signed with the same key.
            return IsTrusted(target, publicKey);
        }

        /// <summary>
        /// Returns the fact an assembly is signed and its public key is the same than the one provided.
        /// </summary>
        /// <param name="target">
        /// </param>
        /// <param name="publicKey">
        /// </param>
        /// <returns>
        /// </returns>
        public static bool IsTrusted(Assembly target, byte[] publicKey)
        {

            // is the target signed?
            if (!IsStrongNamed(target))
            {
                // Unsigned or tampered assemblies are rejected before any key comparison.
                return false;
            }

            // So we check if the target assembly
            // is signed with the specified public key.
            return IsSignedWith(target, publicKey);
        }

        /// <summary>
        /// Indicates if an assembly fits the specified public key.
        /// </summary>
        /// <param name="target">
        /// </param>
        /// <param name="publicKey">
        /// </param>
        /// <returns>
        /// </returns>
        public static bool IsSignedWith(Assembly target, byte[] publicKey)
        {
            // A null key, as from an unsigned executing assembly, never matches.
            if (publicKey == null)
            {
                return false;
            }

            // If the two public keys are not equal,
            // It's not a strong name.
            return CompareByteArrays(target.GetName().GetPublicKey(), publicKey);
        }

        /// <summary>
        /// Checks on an assembly is signed.
        /// </summary>
        /// <param name="target">
        /// </param>
        /// <returns>
        /// </returns>
        public static bool IsStrongNamed(Assembly target)
        {
            // Out flag required by the native call; its value is not used here.
            bool wasVerified = false;

            // get the assembly's path
            string assemblyLocation = target.Location;

            // check
            return StrongNameSignatureVerificationEx(
                                                       assemblyLocation, false, ref wasVerified);
        }

        /// <summary>
        /// Compares byte by byte and returns at the first mismatch; arrays of different lengths
        /// never match.
        /// </summary>
        private static bool CompareByteArrays(byte[] array1, byte[] array2)
        {
            // Throws NullReferenceException if the target has no public key.
            if (array1.Length != array2.Length)
            {
                return false;
            }

            for (int i = 0; i < array1.Length; i++)
            {
                if (!(array1[i] == array2[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}

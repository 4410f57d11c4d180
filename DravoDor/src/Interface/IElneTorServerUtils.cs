/*
 * Declares two string-to-string transforms, named for public-key encryption and decryption.
 */
using System;

namespace DravoDor.Interface
{
    public interface IElneTorServerUtils
    {
        string encryptByPublic(String content);

        string decryptByPublic(String content);
    }
}

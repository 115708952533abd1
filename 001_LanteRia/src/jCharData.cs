/*
 * Declares an empty serializable class that holds no fields or methods.
 */
using System;

[Serializable]
public class jCharData
{
}

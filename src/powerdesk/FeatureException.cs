/*
 * Exception type that adds nothing to Exception.
 */
using System;

public class FeatureException : Exception
{
}

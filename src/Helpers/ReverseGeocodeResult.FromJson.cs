/*
 * Fills this result's address fields from a dynamically typed reverse-geocoding reply that has one
 * of two shapes: one with a Response.View list and one with an Output list. Response is tested
 * first, and the Output shape is read only when Response is null. Each field is read in its own
 * try block, so a read that throws sets just that field to "" (or 0.0 for Relevance) and the
 * remaining fields are still read. An outer catch silently absorbs any other failure, leaving the
 * fields set so far.
 */
namespace ZenreVik.Helpers
{
    using Microsoft.CSharp.RuntimeBinder;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;

    internal partial class ReverseGeocodeResult
    {
        /// <summary>
        /// GeoResult is dynamic, so every member access and every assignment to a typed field is
        /// bound at run time and can throw. Fields are not reset first, so any field this method
        /// does not assign keeps its earlier value. For example, county, state and district are
        /// never written by the Output branch.
        /// </summary>
        internal void FromJson(dynamic GeoResult)
        {
            // This catch covers the null tests and Count checks. If one of those throws, the
            // method ends quietly with whatever fields had already been assigned.
            try
            {
                if (GeoResult.Response != null)
                {
                    // Only View[0].Result[0] is used. An empty View list leaves every field
                    // untouched, whereas an empty Result list makes each per-field read throw and
                    // fall back to "".
                    if (GeoResult.Response.View.Count > 0)
                    {
                        try
                        {
                            // A missing Address, or a value that cannot convert to the field's
                            // type, throws a binder or index exception; the catch below turns that
                            // into an empty string.
                            this.street = GeoResult.Response.View[0].Result[0].Location.Address.Street;
                        }
                        catch (Exception)
                        {
                            this.street = "";
                        }
                        try
                        {
                            this.housenr = GeoResult.Response.View[0].Result[0].Location.Address.HouseNumber;
                        }
                        catch (Exception)
                        {
                            this.housenr = "";
                        }
                        try
                        {
                            this.city = GeoResult.Response.View[0].Result[0].Location.Address.City;
                        }
                        catch (Exception)
                        {
                            this.city = "";
                        }
                        try
                        {
                            this.zipcode = GeoResult.Response.View[0].Result[0].Location.Address.PostalCode;
                        }
                        catch (Exception)
                        {
                            this.zipcode = "";
                        }
                        try
                        {
                            this.country = GeoResult.Response.View[0].Result[0].Location.Address.Country;
                        }
                        catch (Exception)
                        {
                            this.country = "";
                        }
                        try
                        {
                            this.county = GeoResult.Response.View[0].Result[0].Location.Address.County;
                        }
                        catch (Exception)
                        {
                            this.county = "";
                        }
                        try
                        {
                            this.state = GeoResult.Response.View[0].Result[0].Location.Address.State;
                        }
                        catch (Exception)
                        {
                            this.state = "";
                        }
                        try
                        {
                            this.district = GeoResult.Response.View[0].Result[0].Location.Address.District;
                        }
                        catch (Exception)
                        {
                            this.district = "";
                        }
                        try
                        {
                            this.MatchLevel = GeoResult.Response.View[0].Result[0].MatchLevel;
                        }
                        catch (Exception)
                        {
                            this.MatchLevel = "";
                        }
                        try
                        {
                            // If the value cannot convert to the Relevance field's type, the catch
                            // stores 0.0 instead.
                            this.Relevance = GeoResult.Response.View[0].Result[0].Relevance;
                        }
                        catch (Exception)
                        {
                            this.Relevance = 0.0;
                        }
                    }
                }
                else if (GeoResult.Output != null)
                {
                    // This branch is reached only when Response is null, and it reads only the
                    // first Output entry.
                    if (GeoResult.Output.Count > 0)
                    {
                        try
                        {
                            this.street = GeoResult.Output[0].StreetName;
                        }
                        catch (Exception)
                        {
                            this.street = "";
                        }
                        // The suffix is concatenated with no separator, so StreetName "MAIN" and
                        // StreetSuffix "ST" give "MAINST". If the StreetName read failed, street
                        // is "" and holds the suffix alone.
                        if (GeoResult.Output[0].StreetSuffix != null)
                        {
                            try
                            {
                                this.street = this.street + GeoResult.Output[0].StreetSuffix;
                            }
                            catch (Exception)
                            {
                            }
                        }
                        try
                        {
                            // The value is lowercased first because ToTitleCase leaves
                            // all-uppercase words as they are. For example, "MAIN STREET" becomes
                            // "main street" and then "Main Street". If street is null, ToLower
                            // throws, and the empty catch leaves street null.
                            street = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(street.ToLower());
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            this.housenr = GeoResult.Output[0].HouseNumber;
                        }
                        catch (Exception)
                        {
                            this.housenr = "";
                        }
                        try
                        {
                            this.city = GeoResult.Output[0].City;
                        }
                        catch (Exception)
                        {
                            this.city = "";
                        }
                        try
                        {
                            // The city gets the same lowercase-then-title-case step as the street,
                            // using the current thread's culture, so the result can differ between
                            // cultures.
                            city = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(city.ToLower());
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            this.zipcode = GeoResult.Output[0].PostalCode;
                        }
                        catch (Exception)
                        {
                            this.zipcode = "";
                        }
                        try
                        {
                            this.country = GeoResult.Output[0].Country;
                        }
                        catch (Exception)
                        {
                            this.country = "";
                        }
                        try
                        {
                            // The key contains a dot, so it is read through the indexer; member
                            // syntax could not express that name.
                            this.MatchLevel = GeoResult.Output[0]["Geocoder.MatchCode"];
                        }
                        catch (Exception)
                        {
                            this.MatchLevel = "";
                        }
                        try
                        {
                            // In this shape Relevance comes from LocationPrecision, and it falls
                            // back to 0.0 when the read or conversion fails.
                            this.Relevance = GeoResult.Output[0].LocationPrecision;
                        }
                        catch (Exception)
                        {
                            this.Relevance = 0.0;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

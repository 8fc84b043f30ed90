/*
 * A product as exchanged with the service through SaveProduct and LoadProduct;
 * ProductIdFromBusinessKey finds its Id from its LookupCode. Id is its only non-nullable member,
 * so every other value can be left null, which keeps an unset price or flag apart from zero or
 * false.
 */
using System;
using System.Runtime.Serialization;
using LorlaVel.VSF.Entities;

namespace LorlaVel.VSF.OrderProcessing
{
    [DataContract]
    public class Product : EntityBase
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string LookupCode { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string SubDescription1 { get; set; }
        [DataMember] public string SubDescription2 { get; set; }
        [DataMember] public string SubDescription3 { get; set; }
        /// <summary>
        /// EntityHelper.SetProperty converts into the nullable type through TypeConversion, so the
        /// text "1" becomes true and "0" becomes false.
        /// </summary>
        [DataMember] public bool? WebEnabled { get; set; }
        [DataMember] public decimal? Weight { get; set; }
        [DataMember] public decimal? BasePrice { get; set; }
        [DataMember] public string CategoryCode { get; set; }
        [DataMember] public decimal? Cost { get; set; }
        [DataMember] public string CustomCode1 { get; set; }
        [DataMember] public string CustomCode2 { get; set; }
        [DataMember] public string CustomCode3 { get; set; }
        [DataMember] public string CustomCode4 { get; set; }
        [DataMember] public string DepartmentCode { get; set; }
        [DataMember] public decimal? MSRP { get; set; }
        [DataMember] public bool? NoDiscounts { get; set; }
        [DataMember] public decimal? PriceLevelA { get; set; }
        [DataMember] public decimal? PriceLevelB { get; set; }
        [DataMember] public decimal? PriceLevelC { get; set; }
        [DataMember] public decimal? ReorderPoint { get; set; }
        [DataMember] public DateTime? RestockDate { get; set; }
        /// <summary>
        /// Status and Type are plain numeric codes, not enums, so this class passes any int through
        /// without checking it.
        /// </summary>
        [DataMember] public int? Status { get; set; }
        [DataMember] public string TaxClassCode { get; set; }
        [DataMember] public bool? TaxExempt { get; set; }
        [DataMember] public int? Type { get; set; }
    }
}

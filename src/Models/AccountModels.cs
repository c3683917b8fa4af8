/*
 * Defines the Entity Framework context and user-profile entity, plus the view models whose
 * data-annotation attributes check login and business-registration input. UsersContext exposes
 * UserProfile rows, keyed by a database-generated identity. LoginRegistrationModel holds the full
 * registration form, where each field's attributes set its rules: required, length bounds, a regex
 * pattern, or a tie to another field named by string. LoginModel carries the three login fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using PABHtml.Infrastructure.CustomValidationAttributes;

namespace PABHtml.Models
{
    public class UsersContext : DbContext
    {
        /// <summary>
        /// Hands the name PayAnyBizDB to DbContext, which resolves it as a connection string name
        /// or a database name.
        /// </summary>
        public UsersContext()
            : base("PayAnyBizDB")
        {
        }

        public DbSet<UserProfile> UserProfiles { get; set; }
    }

    /// <summary>
    /// UserId is generated by the database on insert, so on a new object it stays 0 until
    /// SaveChanges writes the row and Entity Framework reads the key back.
    /// </summary>
    [Table("UserProfile")]
    public class UserProfile
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int UserId { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// Properties with no attributes, such as UserName, Email, Password, r_password and the audit
    /// fields from Active down, accept any value including null; every rule here lives only in the
    /// attributes.
    /// </summary>
    public class LoginRegistrationModel
    {
        //ACCOUNT REGISTRATION
        public string UserName { get; set; }
        public string Name {get; set;}
        
        public string LastName { get; set; }

        public string Email { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Required fails on null, empty or whitespace-only text; StringLength then allows 2 to 25
        /// characters, so "AB" passes and "A" fails.
        /// </summary>
        [Required(ErrorMessage = "Company Name is required")]
        [StringLength(25, MinimumLength = 2, ErrorMessage="Specify between 2 and 25 of characters")]
        public string v_companyname { get; set; }

        /// <summary>
        /// Without Required, a null DBA passes; any value that is given must be 2 to 25 characters.
        /// </summary>
        [StringLength(25, MinimumLength = 2, ErrorMessage="Specify between 2 and 25 of characters")]
        public string v_dba { get; set; }

        /// <summary>
        /// Digits only, at least one; the field stays optional because the regex check skips null
        /// or empty input.
        /// </summary>
        [RegularExpression("^([0-9]+)$", ErrorMessage = "Provided D.U.N.S Number not valid")]
        public string v_duns { get; set; }

        [Required(ErrorMessage = "Debit Account Number is required")]
        [RegularExpression("^([0-9]+)$", ErrorMessage = "Provided Debit Account Number not valid")]
        public string v_bba { get; set; }

        /// <summary>
        /// The other property is named here as a string, not through nameof, so renaming v_bba does
        /// not update this argument.
        /// </summary>
        [EqualTo("v_bba", "Debit Account Number does not match")]
        public string v_bba_confirm { get; set; }

        /// <summary>
        /// Exactly nine digits with no separators: "123456789" passes, "12-3456789" fails.
        /// </summary>
        [RegularExpression("^([0-9]{9})$", ErrorMessage = "Provided Fed Tax ID Number not valid")]
        [Required(ErrorMessage = "Fed Tax ID Number is required")]
        public string v_tin { get; set; }

        [Required(ErrorMessage = "Email is required")]
        [EmailAddress(ErrorMessage = "Provided email address not valid")]
        public string v_email { get; set; }

        /// <summary>
        /// Letters and spaces only: "Saint Paul" passes, "St. Paul" fails on the period.
        /// </summary>
        [Required(ErrorMessage = "City is required")]
        [RegularExpression("^([A-Za-z ]+)$", ErrorMessage = "Provided City not valid")]
        public string v_city { get; set; }

        [State("Not valid", ErrorMessage = "Provided state not valid")]
        public int v_state { get; set; }

        /// <summary>
        /// Nullable, so an absent country stays null rather than 0, and no attribute checks it.
        /// </summary>
        public int? v_country { get; set; }

        [Bank("Not valid", ErrorMessage = "Provided bank not valid")]
        [Required(ErrorMessage = "Debit Bank is required")]
        public int v_bank { get; set; }

        public string v_accountNumber { get; set; }

        /// <summary>
        /// Same nine-digit pattern as v_tin, so dashes or spaces inside the number fail.
        /// </summary>
        [Required(ErrorMessage = "Debit Routing Number is required")]
        [RegularExpression("^([0-9]{9})$", ErrorMessage = "Debit Routing Number not valid")]
        public string v_routingNumber { get; set; }

        [EqualTo("v_routingNumber", "Debit Account Routing Number does not match")]
        public string v_routingNumber_confirm { get; set; }

        [Bank("Not valid", ErrorMessage = "Provided bank not valid")]
        [Required(ErrorMessage = "Credit Bank is required")]
        public int v_cbank { get; set; }

        [Required(ErrorMessage = "Credit Account Number is required")]
        [RegularExpression("^([0-9]+)$", ErrorMessage = "Provided Credit Account Number not valid")]
        public string v_cba { get; set; }

        [EqualTo("v_cba", "Credit Account Number does not match")]
        public string v_cba_confirm { get; set; }

        [Required(ErrorMessage = "Credit Routing Number is required")]
        [RegularExpression("^([0-9]{9})$", ErrorMessage = "Credit Routing Number not valid")]
        public string v_cr_routingNumber { get; set; }

        [EqualTo("v_cr_routingNumber", "Credit Account Routing Number does not match")]
        public string v_cr_routingNumber_confirm { get; set; }

        [StringLength(25, MinimumLength = 2, ErrorMessage = "Specify between 2 and 25 of characters")]
        [Required(ErrorMessage = "Name is required")]
        public string v_name { get; set; }

        [StringLength(25, MinimumLength = 2, ErrorMessage = "Specify from 2 to 25 of characters")]
        [Required(ErrorMessage = "Last Name is required")]
        public string v_lastname { get; set; }

        /// <summary>
        /// Length counts characters: "abcdef" (6) fails, "abcdefgh" (8) passes, and anything over
        /// 15 fails.
        /// </summary>
        [Required(ErrorMessage = "UserName is required")]
        [StringLength(15, MinimumLength=8, ErrorMessage="Specify from 8 to 15 of characters")]
        public string r_username { get; set; }

        public string r_password { get; set; }

        public string r_useremail { get; set; }

        /// <summary>
        /// Five digits only, so a ZIP+4 value such as "12345-6789" fails.
        /// </summary>
        [RegularExpression("^\\d{5}$", ErrorMessage = "Provided zip code not valid")]
        [Required(ErrorMessage = "Zip Code is required")]
        public string v_zipcode { get; set; }

        /// <summary>
        /// Ten digits, with optional parentheses around the area code and an optional '-', '.' or
        /// space after each of the first two groups: "(555) 123-4567", "555.123.4567" and
        /// "5551234567" all pass, while a leading country code such as "1-555-123-4567" fails.
        /// </summary>
        [RegularExpression("^\\(?([0-9]{3})\\)?[-. ]?([0-9]{3})[-. ]?([0-9]{4})$", ErrorMessage = "Provided phone number not valid")]
        [Required(ErrorMessage = "Phone Number is required")]
        public string v_phone { get; set; }

        /// <summary>
        /// The star lets an empty extension match; any non-digit character fails.
        /// </summary>
        [RegularExpression("^([0-9])*$", ErrorMessage = "Provided phone ext# not valid")]
        public string PhoneExt { get; set; }

        /// <summary>
        /// Same pattern as v_phone, but with no Required, so an empty fax passes.
        /// </summary>
        [RegularExpression("^\\(?([0-9]{3})\\)?[-. ]?([0-9]{3})[-. ]?([0-9]{4})$", ErrorMessage = "Provided fax number not valid")]
        public string v_fax { get; set; }

        public bool RememberMe { get; set; }

        /// <summary>
        /// A string rather than a bool, so Required fails only when the posted value is missing,
        /// empty or whitespace.
        /// </summary>
        [Required(ErrorMessage = "You must agree terms and conditions")]
        public string agree { get; set; }

        public string CustomerEmail { get; set; }

        [Required(ErrorMessage = "Address is required")]
        [StringLength(50, MinimumLength = 2, ErrorMessage = "Specify from 2 to 50 of characters")]
        public string v_address { get; set; }

        public string v_web { get; set; }


        public bool Active { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime ModifiedOn { get; set; }

        public int DebitAccountId { get; set; }

        public int OFACStatus { get; set; }

        public int RegistrationStatus { get; set; }

        public string RequestIP { get; set; }

        public string ConfirmPassword { get; set; }
    }

    /// <summary>
    /// UserName and Password are required and RememberMe defaults to false; DataType.Password only
    /// marks how the field is shown and adds no check.
    /// </summary>
    public class LoginModel
    {
        [Required]
        [Display(Name = "User name")]
        public string UserName { get; set; }

        [Display(Name = "Password")]
        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Display(Name = "Remember me?")]
        public bool RememberMe { get; set; }
    }
}

/*
 * Validation attributes for data-annotation models. Bank and City accept a value whose text parses
 * to an int that a fresh PABRepository finds, and let a null value pass; EqualTo and
 * EqualsIfNotUserMode read another property by name through reflection and require the validated
 * value to equal it; the user-mode attributes read the model's user_mode property to decide
 * whether a rule applies.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using PAB.DataAccess;
using PAB.Model;
using PABHtml.Models;

namespace PABHtml.Infrastructure.CustomValidationAttributes
{
    public class Bank : ValidationAttribute
    {
        public Bank(string msg = "Not valid")
            : base(msg)
        { }
        /// <summary>
        /// A null value makes ToString throw, and the catch lets that case pass as success; input
        /// "12" is looked up as 12, while "abc" fails parsing and returns the error.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            try
            {
                var newvalue = int.Parse(value.ToString());
                PABRepository repository = new PABRepository();

                var bank = repository.getBankById(newvalue);
                if (bank == null)
                    return new ValidationResult(ErrorMessage);
            }
            catch (System.Exception)
            {
                if (value != null)
                    return new ValidationResult(ErrorMessage);

            }


            return ValidationResult.Success;
        }
    }
    public class City : ValidationAttribute
    {
        public City(string msg = "Not valid")
            : base(msg)
        { }
        /// <summary>
        /// Same flow as Bank, with the id looked up through getCityById.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            try
            {
                var newvalue = int.Parse(value.ToString());
                PABRepository repository = new PABRepository();

                var city = repository.getCityById(newvalue);
                if (city == null)
                    return new ValidationResult(ErrorMessage);
            }
            catch (System.Exception)
            {
                if (value != null)
                    return new ValidationResult(ErrorMessage);

            }


            return ValidationResult.Success;
        }
    }

    public class EqualTo : ValidationAttribute
    {
        string Field;
        public EqualTo(string Field, string ErrorMessage = "Not Match")
            : base(ErrorMessage)
        {
            this.Field = Field;
        }
        /// <summary>
        /// Field must name a public property of the model, or GetProperty returns null and the call
        /// throws; a null other value always passes.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext context)
        {

            var instance = context.ObjectInstance;
            var type = instance.GetType();
            var otherValue = type.GetProperty(Field).GetValue(instance, null);
            // Equality uses the other value's Equals, so "a" against "b" fails while "a" against
            // "a" passes.
            if (otherValue != null)
                if (!otherValue.Equals(value))
                    return new ValidationResult(ErrorMessage);

            return ValidationResult.Success;
        }
    }

    public class EqualsIfNotUserMode : ValidationAttribute
    {
        int Mode;
        string Field;
        public EqualsIfNotUserMode(int Mode, string Field, string ErrorMessage = "Not Match")
            : base(ErrorMessage)
        {
            this.Mode = Mode;
            this.Field = Field;
        }
        /// <summary>
        /// The model must have a user_mode property whose text parses to an int; when it equals
        /// Mode the comparison is skipped.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext context)
        {

            var instance = context.ObjectInstance;
            var type = instance.GetType();
            var otherValue = type.GetProperty(Field).GetValue(instance, null);
            int user_mode = int.Parse(type.GetProperty("user_mode").GetValue(instance, null).ToString());
            if (user_mode != Mode)
                if (otherValue != null)
                    if (!otherValue.Equals(value))
                        return new ValidationResult(ErrorMessage);

            return ValidationResult.Success;
        }
    }

    public class NotRequiredIfUserMode : ValidationAttribute
    {
        int Mode;
        public NotRequiredIfUserMode(int Mode, string ErrorMessage = "Invalid field")
            : base(ErrorMessage)
        {
            this.Mode = Mode;
        }

        /// <summary>
        /// When user_mode differs from Mode only null is rejected, so an empty string passes; when
        /// it equals Mode the field is optional.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext context)
        {

            var instance = context.ObjectInstance;
            var type = instance.GetType();
            int user_mode = int.Parse(type.GetProperty("user_mode").GetValue(instance, null).ToString());
            if (user_mode != Mode)
                if (value == null)
                    return new ValidationResult(ErrorMessage);

            return ValidationResult.Success;
        }


    }
}
